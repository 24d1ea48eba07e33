/*
 * Plain name/value pair that MainPage fills and binds; the untyped Value accepts any reading.
 */
using System;

namespace DeviceInfo
{
    public class Status
    {
        String _Name;
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        Object _Value;
        public Object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
}
