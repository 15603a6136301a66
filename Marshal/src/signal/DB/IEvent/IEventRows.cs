/*
 * Plain value types, each holding the fields of one event or signal row. The four event structs
 * have identical fields, as do the four signal structs; because they are distinct types, a row of
 * one cannot be assigned to another without copying field by field.
 */
using System;
using System.Data.SqlClient;

namespace signal.DB.IEvent
{
    public struct returnGetEvent
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String NextFilter;
        /// <summary>
        /// Nullable, so an event row can carry no scan time at all, while the signal rows' Raised
        /// always holds a DateTime.
        /// </summary>
        public System.Nullable<System.DateTime> LastScan;
    }

    public struct returnGetEventByName
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String NextFilter;
        public System.Nullable<System.DateTime> LastScan;
    }

    public struct returnGetSignal
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String Url;
        public System.DateTime Raised;
        public System.String Result;
        public System.String Identity;
        public System.String State;
        /// <summary>
        /// An Int64 like the ID of the event structs, the only field in a signal row with that type
        /// apart from its own ID.
        /// </summary>
        public System.Int64 EventID;
    }

    public struct returnListEvent
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String NextFilter;
        public System.Nullable<System.DateTime> LastScan;
    }

    public struct returnListEventByName
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String NextFilter;
        public System.Nullable<System.DateTime> LastScan;
    }

    public struct returnListSignal
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String Url;
        public System.DateTime Raised;
        public System.String Result;
        public System.String Identity;
        public System.String State;
        public System.Int64 EventID;
    }

    /// <summary>
    /// Same fields and order as returnGetSignal, so code that copies one signal row into another
    /// can map each field by name.
    /// </summary>
    public struct returnListSignalByEvent
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String Url;
        public System.DateTime Raised;
        public System.String Result;
        public System.String Identity;
        public System.String State;
        public System.Int64 EventID;
    }

    public struct returnListSignalByNameIdentity
    {
        public System.Int64 ID;
        public System.String Name;
        public System.String Url;
        public System.DateTime Raised;
        public System.String Result;
        public System.String Identity;
        public System.String State;
        public System.Int64 EventID;
    }
}
