/// <summary>
/// Keys records by int, writing each key with ToString and reading it back with int.Parse, which
/// throws on non-integer text.
/// </summary>
public sealed class IntRecordCollection<T> : RecordCollection<int, T>
    where T : RecordBase, new()
    {
        public IntRecordCollection()
        {}

        protected sealed override string ConvertKeyToStr(int key)
        {
            return key.ToString();
        }

        protected sealed override int ConvertStrToKey(string str)
        {
            return int.Parse(str);
        }
    }
