/*
 * Base for records that load from and dump to string-keyed dictionaries, track a revision number
 * and last-modified time, and notify listeners on change. LoadOverwrite and Merge move the
 * reserved "@@rev" and "@@modified" entries into those fields, pass the rest to the subclass with
 * events muted, then call OnAfterDeserialize and emit once. Dump and DumpChanges call
 * OnBeforeSerialize, let the subclass fill the result and append both reserved entries. A record
 * linked to a parent with SetParent takes its revision from the top of the chain, since MarkDirty
 * climbs the parents before copying the revision down.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

#pragma warning disable 0108

public abstract class RecordBase
{
  public delegate void ListenerWithParam(RecordBase obj);

  const string REVISION_KEY = "@@rev";
  const string LAST_MODIFIED_KEY= "@@modified";

  private RecordBase parent_;
  private ulong revision_ = 0;
  private DateTime lastModifiedUtc_ = DateTime.UtcNow;

  #region Event handlers
  private readonly List<Action> _listeners = new List<Action>();
  private readonly List<ListenerWithParam> _listenersWithParam = new List<ListenerWithParam>();
  /// <summary>
  /// Starts out true and is only turned off while LoadOverwrite or Merge hand data to the subclass.
  /// </summary>
  private bool emitting_ = true;
  #endregion

  protected RecordBase() {}

  public ulong Revision {
    get { return revision_; }
  }

  public DateTime LastModifiedUtc {
    get { return lastModifiedUtc_; }
  }

  // Virtual functions
  #region Virtual functions
  protected abstract void OnOverwrite(Dictionary<string, object> source);
  protected abstract void OnMerge(Dictionary<string, object> source);
  protected abstract void OnDump(Dictionary<string, object> result);
  protected abstract void OnDumpChanges(Dictionary<string, object> result, ulong lastDumpRevision);
  #endregion

  // Event handler methods
  #region Event handler methods
  public void Listen(Action listener) {
    _listeners.Add(listener);
  }

  /// <summary>
  /// Listen allows duplicates and Remove takes out one occurrence, so a listener added twice needs
  /// two Unlisten calls.
  /// </summary>
  public void Unlisten(Action listener) {
    if (!_listeners.Contains(listener)) {
      return;
    }
    _listeners.Remove(listener);
  }

  public void Listen(ListenerWithParam listener) {
    _listenersWithParam.Add(listener);
  }

  public void Unlisten(ListenerWithParam listener) {
    if (!_listenersWithParam.Contains(listener)) {
      return;
    }
    _listenersWithParam.Remove(listener);
  }

  /// <summary>
  /// Count is read again on each step, so a listener added during emission is still called in the
  /// same pass.
  /// </summary>
  protected void Emit() {
    if (!emitting_) {
      return;
    }

    for (int i = 0; i < _listeners.Count; ++i) {
      Action listener = _listeners[i];
      if (listener != null) {
        listener();
      }
    }

    for (int i = 0; i < _listenersWithParam.Count; ++i) {
      ListenerWithParam listener = _listenersWithParam[i];
      if (listener != null) {
        listener(this);
      }
    }
  }
  #endregion

  // Event emitter
  #region Event emitter
  protected void DisableEmit() {
    emitting_ = false;
  }

  protected void EnableEmit() {
    emitting_ = true;
  }
  #endregion

  // Utility methods
  #region Utility methods
  public void MarkDirty() {
    Emit();

    if (parent_ != null) {
      parent_.MarkDirty();
    }

    if (parent_ == null) {
      revision_ += 1;
    } else {
      revision_ = parent_.revision_;
    }

    lastModifiedUtc_ = DateTime.UtcNow;
  }

  public void LoadOverwrite(Dictionary<string, object> source) {
    // Null or empty input leaves the record unchanged and emits nothing.
    if (source == null || source.Count == 0) {
      return;
    }
    source = new Dictionary<string, object>(source); // the defaults are taken out of a copy

    DisableEmit();
    LoadOverwriteDefaults(source);
    OnOverwrite(source);
    EnableEmit();
    // Runs before the single Emit, so listeners see whatever it adjusts.
    OnAfterDeserialize();
    Emit();
  }

  /// <summary>
  /// Unlike LoadOverwrite this works on the caller's dictionary, so the reserved keys are removed
  /// from it.
  /// </summary>
  public void Merge(Dictionary<string, object> source) {
    if (source == null || source.Count == 0) {
      return;
    }

    DisableEmit();
    MergeDefaults(source);
    OnMerge(source);
    EnableEmit();
    OnAfterDeserialize();
    Emit();
  }

  public Dictionary<string, object> Dump() {
    Dictionary<string, object> result = new Dictionary<string, object>();
    OnBeforeSerialize();
    OnDump(result);
    DumpDefaults(result);
    return result;
  }

  public Dictionary<string, object> DumpChanges(ulong lastDumpRevision) {
    // Example: at revision 5, a lastDumpRevision of 5 or more returns null, while 4 produces a
    // dump.
    if (lastDumpRevision >= revision_) {
      return null;
    }

    Dictionary<string, object> result = new Dictionary<string, object>();
    OnBeforeSerialize();
    OnDumpChanges(result, lastDumpRevision);
    DumpDefaults(result);
    return result;
  }

  private void LoadOverwriteDefaults(Dictionary<string, object> source) {
    if (source.ContainsKey(REVISION_KEY)) {
      // Convert.ToUInt64 accepts both the string written by DumpDefaults and numeric values.
      revision_ = Convert.ToUInt64(source[REVISION_KEY]);
      source.Remove(REVISION_KEY);
    }
    if (source.ContainsKey(LAST_MODIFIED_KEY)) {
      // The stored value must be a string; any other type makes this cast throw.
      lastModifiedUtc_ = FastDateTime.Parse((string)source[LAST_MODIFIED_KEY]);
      source.Remove(LAST_MODIFIED_KEY);
    }
  }

  private void MergeDefaults(Dictionary<string, object> source) {
    LoadOverwriteDefaults(source);
  }

  private void DumpDefaults(Dictionary<string, object> result) {
    result.Add(REVISION_KEY, revision_.ToString());
    result.Add(LAST_MODIFIED_KEY, FastDateTime.ToString(lastModifiedUtc_));
  }
  #endregion

  // Accessors
  #region Accessors
  protected RecordBase GetParent(RecordBase record) {
    return record.parent_;
  }

  protected void SetParent(RecordBase record, RecordBase parent) {
    record.parent_ = parent;
  }
  #endregion

  // Serializer/deserializer callbacks
  #region Serializer/deserializer callbacks
  protected virtual void OnBeforeSerialize() {}
  protected virtual void OnAfterDeserialize() {}
  #endregion
}
