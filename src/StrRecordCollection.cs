/// <summary>
/// Keys records by string, passing keys through unchanged when dumping and loading.
/// </summary>
public sealed class StrRecordCollection<T> : RecordCollection<string, T>
    where T : RecordBase, new()
    {
        public StrRecordCollection()
        {}

        protected sealed override string ConvertKeyToStr(string key)
        {
            return key;
        }

        protected sealed override string ConvertStrToKey(string str)
        {
            return str;
        }
    }
