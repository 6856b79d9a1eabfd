/*
 * Maps a record's property fields to and from Dictionary<string, object> form using reflection.
 * The constructor collects the fields once, links each nested RecordBase field to this record as
 * its parent, then calls SetupMergeStrategy so subclasses can register per-field merge predicates.
 * OnOverwrite and OnMerge walk incoming entries, skip names that are not property fields, recurse
 * into nested records and deserialize everything else. OnDump and OnDumpChanges go the other way
 * through Serialize, and the changes variant drops nested records whose Revision is not past the
 * given revision.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

// Data holder, with support of efficient incremental updates.

// For something more complex, consider RecordCollection<,>.

public abstract class Record : RecordBase
{
    /// <summary>
    /// Property fields of the runtime type, filled once by the constructor and reused by both dump
    /// methods.
    /// </summary>
    private readonly List<FieldInfo> propertyFields_ = new List<FieldInfo>();
    /// <summary>
    /// Names of the same fields, used only to validate SetMergeStrategy calls.
    /// </summary>
    private readonly HashSet<string> fieldNames_ = new HashSet<string>();
    public delegate bool MergePredicate(object newValue);
    /// <summary>
    /// Per-field merge predicates; a field without an entry always merges.
    /// </summary>
    private readonly Dictionary<string, MergePredicate> mergePredicates_ = new Dictionary<string, MergePredicate>();

    public Record()
    {
        // These run in the base constructor, before any derived constructor body. Nested record
        // fields must therefore already be set by field initializers when CheckAndTraceChildrens
        // reads them, and SetupMergeStrategy overrides can rely only on such initialized state.
        GetValidPropertyFields();
        CheckAndTraceChildrens();
        SetupMergeStrategy();
    }

    private void CheckAndTraceChildrens()
    {
        for (int i = 0; i < propertyFields_.Count; ++i)
        {
            FieldInfo field = propertyFields_[i];
            Type type = field.FieldType;
            if (type.IsSubclassOf(typeof(RecordBase)))
            {
                // Nested records are mutated in place by OnOverwrite and OnMerge, never
                // reassigned, so a writable one fails construction.
                if (!field.IsInitOnly)
                    throw new Exception("RecordBase field should be marked with readonly: " + GetType().Name + " -> " + field.Name);

                var record = (RecordBase)field.GetValue(this);
                SetParent(record, this);
            }
        }
    }

    protected sealed override void OnOverwrite(Dictionary<string, object> source)
    {
        foreach (var entry in source)
        {
            // Looked up by name on each entry rather than through propertyFields_, then filtered
            // by the same naming rule.
            var field = GetType().GetField(entry.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
                continue; // removed property
            if (!IsValidPropertyField(field))
                continue;

            var value = entry.Value; // serialized value/dict
            Type type = field.FieldType;
            var oldFieldValue = field.GetValue(this); // actual value/object/null

            try
            {
                // A null nested record throws on the call below, and the exception is swallowed by
                // the catch.
                if (type.IsSubclassOf(typeof(RecordBase)))
                {
                    var record = oldFieldValue as RecordBase;
                    record.LoadOverwrite(value as Dictionary<string, object>);
                }
                else
                {
                    // Deserialize returns primitives unconverted, so a value of another runtime
                    // type, such as a boxed long for an int field, makes SetValue throw and the
                    // field keeps its old value.
                    field.SetValue(this, Deserialize(type, value));
                }
            }
            catch (Exception)
            {
                // If something bad happened, we just remain the current one.
            }
        }
    }

    /// <summary>
    /// Same walk as OnOverwrite, but each field must first pass its merge predicate, and nested
    /// records receive Merge instead of LoadOverwrite.
    /// </summary>
    protected sealed override void OnMerge(Dictionary<string, object> source)
    {
        foreach (var entry in source)
        {
            var field = GetType().GetField(entry.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
                continue; // removed property
			if (!IsValidPropertyField(field))
				continue;

            var value = entry.Value; // serialized value/dict
            Type type = field.FieldType;
            var oldFieldValue = field.GetValue(this); // actual value/object/null

            // The predicate sees the raw incoming value (a dictionary for nested records) and runs
            // outside the try, so an exception it throws propagates.
            bool shouldMerge = ShouldMergeField(entry.Key, value);
            if (!shouldMerge)
                continue;

            try
            {
                if (type.IsSubclassOf(typeof(RecordBase)))
                {
                    var record = oldFieldValue as RecordBase;
                    record.Merge(value as Dictionary<string, object>);
                }
                else
                {
                    field.SetValue(this, Deserialize(type, value));
                }
            }
            catch (Exception)
            {
                // If something bad happened, we just remain the current one.
            }
        }
    }

    private bool ShouldMergeField(string fieldName, object value)
    {
        MergePredicate predicate = null;
        if (!mergePredicates_.TryGetValue(fieldName, out predicate))
            return true;

        return predicate(value);
    }

    /// <summary>
    /// Set predicate that decides if new data should be merge into this instance
    /// </summary>
	public void SetMergeStrategy(string fieldName, MergePredicate predicate)
    {
        // Only names collected as property fields are accepted; setting the same field again
        // replaces its predicate.
        if (!fieldNames_.Contains(fieldName))
            throw new InvalidOperationException("Can't find a field: " + fieldName);

        mergePredicates_[fieldName] = predicate;
    }

    /// <summary>
    /// Writes every property field in full, with nested records going through their own Dump.
    /// </summary>
    protected sealed override void OnDump(Dictionary<string, object> result)
    {
        for (int i = 0; i < propertyFields_.Count; ++i)
        {
            FieldInfo field = propertyFields_[i];

            string propertyName = field.Name;
            object newValue = Serialize(field.FieldType, field.GetValue(this));

            result.Add(propertyName, newValue);
        }
    }

    protected sealed override void OnDumpChanges(Dictionary<string, object> result, ulong lastDumpRevision)
    {
        for (int i = 0; i < propertyFields_.Count; ++i)
        {
            FieldInfo field = propertyFields_[i];
            string propertyName = field.Name;
            Type type = field.FieldType;
            object value = field.GetValue(this);
            // With dumpChanges, Serialize returns null for a nested record whose Revision is not
            // above lastDumpRevision. For example, with the last dump at 7, a child at 7 gives
            // null and is left out, while a child at 9 gives DumpChanges(7).
            object newValue = Serialize(type, value, true, lastDumpRevision);
            bool isRecord = type.IsSubclassOf(typeof(RecordBase));

            // Only nested records are filtered; every other property is written on every call, and
            // a null primitive is still written as null.
            if (isRecord && (newValue == null))
                continue;

            result.Add(propertyName, newValue);
        }
    }

    private void GetValidPropertyFields()
    {
        propertyFields_.Clear();
        // GetFields on the runtime type does not return private fields declared in base classes,
        // so Record's own private fields are never picked up even though their names start in
        // lower case.
        FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        for (int i = 0; i < fields.Length; ++i)
        {
            FieldInfo field = fields[i];
            if (!IsValidPropertyField(field))
                continue;

            fieldNames_.Add(field.Name);
            propertyFields_.Add(field);
        }
    }

    // override pin merge strategy here
    protected virtual void SetupMergeStrategy()
    {
    }

    // Field is considered property iff its name starts with a lower-case char
    // and doesn't start with "_".
    private static bool IsValidPropertyField(FieldInfo field)
    {
        string name = field.Name;
        // For example "score" qualifies, while "Score" and "_score" do not.
        if (char.IsLower(name[0]) && !name.StartsWith("_"))
            return true;

        return false;
    }

    private static object Deserialize(Type type, object value)
    {
        // Primitives and object pass through as-is; no numeric conversion happens here.
        if (type == typeof(int) ||
            type == typeof(string) ||
            type == typeof(bool) ||
            type == typeof(float) ||
            type == typeof(double) ||
            type == typeof(System.Object))
        {
            return value;
        }
        // Enum.ToObject accepts any boxed integral value and maps it onto the enum type.
        if (type.IsEnum)
        {
            // System.Int64 value, should get store type
            return Enum.ToObject(type, value);
        }
        else if (type == typeof(DateTime) || type == typeof(DateTime?))
        {
            // Null maps to null, which suits DateTime?; any other value must be a string
            // FastDateTime.Parse accepts.
            if (value == null)
                return null;
            return FastDateTime.Parse(value as string);
        }
        else if (type.IsArray)
        {
            // Arrays arrive as List<object>, and anything else yields null; each element is
            // deserialized by the element type.
            var list = value as List<object>;
            if (list == null)
                return null;
            var itemType = type.GetElementType();
            var array = Array.CreateInstance(itemType, list.Count);
            for (int i = 0;i < array.Length;++i) {
                array.SetValue(Deserialize(itemType, list[i]), i);
            }
            return array;
        }
        // Unsupported types throw, and OnOverwrite and OnMerge catch this and keep the field
        // unchanged.
        throw new Exception("unsupported type: " + type.Name);
    }

    /// <summary>
    /// Mirror of Deserialize; dumpChanges only affects nested records.
    /// </summary>
    private static object Serialize(Type type, object value,
        bool dumpChanges = false, ulong lastDumpRevision = 0)
    {
        if (type == typeof(int) ||
            type == typeof(string) ||
            type == typeof(bool) ||
            type == typeof(float) ||
            type == typeof(double) ||
            type == typeof(System.Object))
        {
            return value;
        }
        if (type.IsSubclassOf(typeof(RecordBase)))
        {
            var record = value as RecordBase;
            if (!dumpChanges)
                return record.Dump();
            return (record.Revision > lastDumpRevision) ?
                record.DumpChanges(lastDumpRevision) : null;
        }
        if (type.IsEnum)
        {
            // Unboxing cast, so it holds for enums backed by int.
            return (int) value; // convert to Int32
        }
        else if (type == typeof(DateTime))
        {
            return FastDateTime.ToString((DateTime)value);
        }
        else if (type == typeof(DateTime?))
        {
            var nv = (DateTime?) value;
            if (!nv.HasValue)
                return null;
            return FastDateTime.ToString(nv.Value);
        }
        else if (type.IsArray)
        {
            // A null array serializes to null; elements are serialized in full, without
            // dumpChanges.
            var array = value as Array;
            if (array == null)
                return null;
            var list = new List<object>();
            var itemType = type.GetElementType();
            for (int i = 0; i < array.Length; ++i)
            {
                var item = array.GetValue(i);
                list.Add(Serialize(itemType, item));
            }
            return list;
        }
        throw new Exception("unsupported type: " + type.Name);
    }
}
