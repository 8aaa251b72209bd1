/*
 * Rebuilds a small table through CDAL, inserts three rows whose values CUtility.ToSQL turns into
 * SQL text, then prints each row, the row count and the price sum. Prices are 1.25 times the row
 * number (1.25, 2.50, 3.75), so the sum is 7.50.
 */
using System;
using System.Data;
using DralaRen;

// The library's example: opens CDAL on the shipped Config.xml, writes a few rows and reads them back.
class Program
{
    static void Main()
    {
        CDAL dal = new CDAL("DralaRenODBC");
        // Dropping first lets a second run work, since create would fail on a table left from the
        // last run.
        dal.ExecNonQuery("drop table if exists example_fruit");
        dal.ExecNonQuery("create table example_fruit (id int, name varchar(20), price numeric(8,2))");

        string[] names = { "apple", "pear", "plum" };
        for (int i = 0; i < names.Length; i++)
        {
            dal.ExecNonQuery("insert into example_fruit values (" + (i + 1) + ", " +
                CUtility.ToSQL(names[i]) + ", " + CUtility.ToSQL(1.25m * (i + 1), "NUMBER") + ")");
        }

        DataTable dt = dal.GetDataTable("select id, name, price from example_fruit order by id");
        foreach (DataRow dr in dt.Rows)
        {
            Console.WriteLine("{0} {1} {2}", dr["id"], dr["name"], CUtility.DecimalToText(dr["price"], 2));
        }
        Console.WriteLine("rows: " + dal.ExecScalar("select count(*) from example_fruit"));
        Console.WriteLine("total: " + dal.ExecDecimal("select sum(price) from example_fruit"));
    }
}
