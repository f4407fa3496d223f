/*
 * Holds the shared string constants for the project and one date-time format pattern. Nothing here
 * reads or writes them, so what each one means comes from the code that uses it.
 */
using System;

namespace ZalvaNex.CP
{
    /// <summary>
    /// Because these are const fields, their values are copied into each assembly that uses them at
    /// build time, so changing one means rebuilding those assemblies.
    /// </summary>
    public static class Consts
    {
        public const string SERVICE = "Service";
        public const string SERVICESTATE = "ServiceState";
        public const string SERVICERANK = "ServiceRank";
        public const string RESPONSE = "Response";
        public const string REMARK = "Remark";
        public const string USERNAME = "UserName";
        public const string RESULT = "Result";
        public const string DATA = "Data";
        public const string CID = "CID";
        public const string SIGN = "Sign";
        public const string SAFESIGN = "SafeSign";
        public const string SAFESIGN2 = "SafeSign2";
        public const string INITCODE = "InitCode";
        public const string SESSIONID = "SessionID";
        public const string SESSIONCODE = "SessionCode";
        public const string NOTETIME = "NoteTime";

        public const string TYPE = "Type";
        public const string DATAID = "DataID";
        public const string DATACOUNT = "DataCount";

        public const string ITEM = "Item";
        public const string ID = "ID";
        public const string CPDATA = "CPData";

        public const string TIME = "Time";
        public const string DATE = "Date";

        /// <summary>
        /// Capital MM is the month and lowercase mm the minutes; HH is the 24-hour clock, so half
        /// past three in the afternoon gives a time part of 15:30:00.
        /// </summary>
        public const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss";

        public const string NEEDPWD = "NeedPwd";

        public const string AUTO_DATA_UPDATE = "Auto_Data_Update";
    }
}
