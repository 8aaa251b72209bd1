/*
 * Runs CDAL through the ODBC section of Config.xml, naming the section explicitly in every test
 * and speaking PostgreSQL SQL through it. The tests cover opening and closing, plain statements,
 * each scalar helper and its answer for null, readers, adapters, function mode and local
 * transactions. They also check the error messages raised when configuration or SQL fails. Tests
 * that build tables drop any left from an earlier run first, so reruns start from the same state.
 */
using System;
using System.Data;
using System.IO;
using DralaRen;
using Xunit;

namespace DralaRen.Tests
{
    // CDAL on config/Config.xml's ODBC section: PostgreSQL through psqlODBC.
    public class CdalOdbcTests
    {
        /// <summary>
        /// Name of the Config.xml section these tests open; CDAL(string) reads its settings from
        /// there instead of the default AppName section.
        /// </summary>
        const string Section = "DralaRenODBC";

        [Fact]
        public void OpensTheSectionByName()
        {
            CDAL dal = new CDAL(Section);
            Assert.Equal(DBType.ODBC, dal.DBType);
            Assert.Equal(ConnectionState.Open, dal.Connection.State);
            // The connection string is built from the section's values, with the user and password
            // appended last.
            Assert.EndsWith("BoolsAsChar=0;;UID=dralaren;PWD=Drala-2024", dal.ConnectionString);
            // CloseConn closes the same Connection object, which stays reachable so its State can
            // be read.
            dal.CloseConn();
            Assert.Equal(ConnectionState.Closed, dal.Connection.State);
        }

        [Fact]
        public void ExecNonQueryCreatesInsertsAndUpdates()
        {
            CDAL dal = new CDAL(Section);
            dal.ExecNonQuery("drop table if exists odbc_items");
            dal.ExecNonQuery("create table odbc_items (id int, name varchar(20))");
            dal.ExecNonQuery("insert into odbc_items values (1, 'one'), (2, 'two')");
            dal.ExecNonQuery("update odbc_items set name = 'TWO' where id = 2");
            // string_agg ordered by id gives one,TWO, showing that the update changed only row 2.
            Assert.Equal("one,TWO", dal.ExecString("select string_agg(name, ',' order by id) from odbc_items"));
        }

        [Fact]
        public void ScalarsAndTheirAnswersForNull()
        {
            CDAL dal = new CDAL(Section);
            Assert.Equal(7, Convert.ToInt32(dal.ExecScalar("select 7")));
            Assert.Equal("abc", dal.ExecString("select 'abc'"));
            Assert.Equal(42, dal.ExecInt("select 42"));
            Assert.Equal(1.25m, dal.ExecDecimal("select 1.25::numeric(10,2)"));
            Assert.True(dal.ExecBoolean("select true"));

            // Null answers differ per helper: empty string, int.MinValue, 0m and false, so a
            // caller cannot tell null from those values.
            Assert.Equal("", dal.ExecString("select null::text"));
            Assert.Equal(int.MinValue, dal.ExecInt("select null::int"));
            Assert.Equal(0m, dal.ExecDecimal("select null::numeric"));
            Assert.False(dal.ExecBoolean("select null::boolean"));
        }

        [Fact]
        public void ExecReaderReadsTheRows()
        {
            CDAL dal = new CDAL(Section);
            int n = 0;
            // generate_series gives rows 1 to 3, and each row's second column must match the
            // running count.
            using (IDataReader dr = dal.ExecReader("select g, 'row ' || g from generate_series(1, 3) g"))
            {
                while (dr.Read())
                {
                    n++;
                    Assert.Equal("row " + n, dr.GetString(1));
                }
            }
            Assert.Equal(3, n);
        }

        [Fact]
        public void GetDataSetAndGetDataTableFill()
        {
            CDAL dal = new CDAL(Section);
            DataSet ds = dal.GetDataSet("select 1 as id, 'a' as name union all select 2, 'b'");
            // One query fills exactly one table in the DataSet.
            Assert.Single(ds.Tables);
            Assert.Equal(2, ds.Tables[0].Rows.Count);

            DataTable dt = dal.GetDataTable("select g as id from generate_series(1, 4) g order by g desc");
            Assert.Equal(4, dt.Rows.Count);
            // The descending order is kept, so the first row holds 4.
            Assert.Equal(4, Convert.ToInt32(dt.Rows[0]["id"]));
        }

        [Fact]
        public void FunctionModeCallsTheFunctionWithItsArguments()
        {
            CDAL dal = new CDAL(Section);
            // The function lives in the dbo schema; in Function mode both a bare name and a
            // schema-qualified name with a trailing space reach it.
            dal.ExecNonQuery("create schema if not exists dbo");
            dal.ExecNonQuery("create or replace function dbo.odbc_label(a int, b varchar) returns varchar as 'select b || a' language sql");
            dal.CmdType = CmdType.Function;
            // Arguments go into the call as written: numbers plainly, strings quoted first,
            // whether by Quote or by hand. Worked: b || a with 'no' and 5 gives no5.
            Assert.Equal("no5", dal.ExecString("odbc_label", 5, CUtility.Quote("no")));
            Assert.Equal("no6", dal.ExecString("dbo.odbc_label ", 6, "'no'"));
        }

        [Fact]
        public void CommitKeepsTheRowsAndRollbackDropsThem()
        {
            CDAL dal = new CDAL(Section);
            dal.ExecNonQuery("drop table if exists odbc_trans");
            dal.ExecNonQuery("create table odbc_trans (id int)");

            // BeginTrans and CommitTrans report success as true.
            Assert.True(dal.BeginTrans());
            dal.ExecNonQuery("insert into odbc_trans values (1)");
            Assert.True(dal.CommitTrans());

            dal.BeginTrans();
            dal.ExecNonQuery("insert into odbc_trans values (2)");
            Assert.True(dal.InTrans);
            // The uncommitted row is already visible to the same connection, giving a count of 2.
            Assert.Equal(2, dal.ExecInt("select count(*) from odbc_trans"));
            dal.RollbackTrans();
            Assert.False(dal.InTrans);
            // After the rollback only the committed row 1 is left.
            Assert.Equal("1", dal.ExecString("select string_agg(id::text, ',') from odbc_trans"));
        }

        [Fact]
        public void FailuresRaiseTheLibrarysMessages()
        {
            // CDAL looks for Config.xml in the folder named by windir, so pointing windir at an
            // empty temporary folder makes construction fail. The old value is restored in
            // finally.
            string windir = Environment.GetEnvironmentVariable("windir");
            string dir = UtilityTests.NewTempDir();
            try
            {
                Environment.SetEnvironmentVariable("windir", dir);
                // Without a config file the constructor throws the library's missing-file message.
                Assert.Contains("配置文件不存在", Assert.Throws<Exception>(() => new CDAL(Section)).Message);

                // The same section with another password; CDAL checks the backslash name and reads dir/Config.xml.
                File.Copy(Path.Combine(windir, "Config.xml"), Path.Combine(dir, "Config.xml"));
                File.WriteAllText(dir + "\\Config.xml", "");
                // The password is written encrypted, the form the section keeps it in; a wrong one
                // makes the connection fail with the ConnToDB prefix.
                CUtility.XmlSetValue(Section, "USERPWD", CUtility.Encrypt("wrong"), Path.Combine(dir, "Config.xml"));
                Assert.StartsWith("ConnToDB:", Assert.Throws<Exception>(() => new CDAL(Section)).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", windir);
                File.Delete(dir + "\\Config.xml");
            }

            // Back on the real configuration, a statement against a missing table throws with
            // ExecNonQuery, the SQL and a \n\r separator before the server's text.
            CDAL dal = new CDAL(Section);
            string sql = "insert into no_such_table values (1)";
            Exception e = Assert.Throws<Exception>(() => dal.ExecNonQuery(sql));
            Assert.StartsWith("ExecNonQuery: " + sql + "\n\r", e.Message);
            Assert.Contains("does not exist", e.Message);
        }
    }
}
