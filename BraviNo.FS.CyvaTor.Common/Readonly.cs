using System;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>A write-once cell: the first SetOnce keeps its value, later ones return false.</summary>
    [Serializable]
    public class Readonly<T>
    {
        T value;
        bool isSet;

        public T Value
        {
            get { return value; }
        }

        public bool SetOnce(T v)
        {
            lock (this)
            {
                if (isSet) return false;
                value = v;
                isSet = true;
                return true;
            }
        }
    }
}
