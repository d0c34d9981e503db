using System.Collections.Generic;

public class clsall
{
    public enum enum_Serveriplist
    {
        s103,
        s219,
        tot1,
        mssql
    }

    /// <summary>
    /// Where each server's SQL address is; the host points them at the servers it runs.
    /// </summary>
    public static Dictionary<enum_Serveriplist, string> ServerUrl = new Dictionary<enum_Serveriplist, string>()
    {
        { enum_Serveriplist.s103, "http://localhost:8080/sql" },
        { enum_Serveriplist.s219, "http://localhost:8080/sql" },
        { enum_Serveriplist.tot1, "http://localhost:8080/sql" },
        { enum_Serveriplist.mssql, "http://localhost:8080/sql" }
    };
}
