/*
 * Exercises CDAL and CUtility against the application's default section. That section reports
 * DBType MSSQL, yet the SQL it runs is PostgreSQL's dialect: drop table if exists, on conflict,
 * string_agg and ::text. Each test builds its own CDAL, which is already open once constructed.
 * Each test also creates or resets the tables and rows it reads, so the tests can run again on the
 * same database. The CUtility calls take no CDAL and still read rows written through one.
 */
using System;
using System.Data;
using System.Globalization;
using DralaRen;
using Xunit;

namespace DralaRen.Tests
{
    // CDAL on config/Config.xml's MSSQL section, the tests' AppName: the SQL Server stand-in in front of PostgreSQL.
    public class CdalMssqlTests
    {
        [Fact]
        public void OpensTheAppNameSectionAndRunsStatementsAndQueries()
        {
            // The parameterless constructor picks the section named by AppName and opens the
            // connection at once; no Open call comes before the queries.
            CDAL dal = new CDAL();
            Assert.Equal("DralaRenMSSQL", dal.AppName);
            Assert.Equal(DBType.MSSQL, dal.DBType);
            Assert.Equal(ConnectionState.Open, dal.Connection.State);

            dal.ExecNonQuery("drop table if exists mssql_items");
            dal.ExecNonQuery("create table mssql_items (id int, big bigint, price numeric(10,3), ratio float, ok boolean, name text, at timestamp)");
            // Row 2 holds nothing but its id, so every other column type is checked for coming
            // back as DBNull.
            dal.ExecNonQuery("insert into mssql_items values (1, 5000000000, -12.5, 0.25, true, 'één', '2024-03-05 14:07:09'), (2, null, null, null, null, null, null)");
            dal.ExecNonQuery("update mssql_items set price = price * 2 where id = 1");
            Assert.Equal(2, dal.ExecInt("select count(*) from mssql_items"));
            // Worked: -12.5 doubled by the update is -25, read back as a decimal.
            Assert.Equal(-25m, dal.ExecDecimal("select price from mssql_items where id = 1"));

            DataTable dt = dal.GetDataTable("select * from mssql_items order by id");
            // Each column comes back as its .NET type: int, long (the value is past int's range),
            // decimal, double, bool, string and DateTime. The decimal keeps scale 3 but still
            // equals -25m.
            Assert.Equal(new object[] { 1, 5000000000L, -25.000m, 0.25, true, "één", new DateTime(2024, 3, 5, 14, 7, 9) }, dt.Rows[0].ItemArray);
            DBNull n = DBNull.Value;
            Assert.Equal(new object[] { 2, n, n, n, n, n, n }, dt.Rows[1].ItemArray);

            using (IDataReader dr = dal.ExecReader("select name from mssql_items where id = 1"))
            {
                Assert.True(dr.Read());
                Assert.Equal("één", dr.GetString(0));
            }
            // Failures surface as a plain Exception whose message starts with the method name and
            // the SQL, followed by the server's own error text.
            Exception e = Assert.Throws<Exception>(() => dal.ExecScalar("select nothing from mssql_items"));
            Assert.StartsWith("ExecScalar: select nothing from mssql_items", e.Message);
            Assert.Contains("column \"nothing\" does not exist", e.Message);
        }

        [Fact]
        public void StoredProcedureModeExecutesTheProcedure()
        {
            CDAL dal = new CDAL();
            // on conflict makes the insert rerunnable: a leftover row just has its value set back
            // to 'on'.
            dal.ExecNonQuery("insert into pubConfigValue values ('en', 'SP_MODE', 'on') on conflict (lang, code) do update set value = 'on'");
            dal.CmdType = CmdType.SP;
            // In SP mode the first argument names the procedure and the others are passed as SQL
            // literals, so strings arrive already quoted.
            Assert.Equal("on", dal.ExecString("pubConfigValueSelDel_sp", "'en'", "'GET_SINGLE_VALUE'", "'SP_MODE'"));
            // A code with no row gives an empty string, not null or an exception.
            Assert.Equal("", dal.ExecString("pubConfigValueSelDel_sp", "'en'", "'GET_SINGLE_VALUE'", "'NO_SUCH_CODE'"));
        }

        [Fact]
        public void DistributedTransactionsCommitAndRollBack()
        {
            CDAL dal = new CDAL();
            dal.ExecNonQuery("drop table if exists mssql_trans");
            dal.ExecNonQuery("create table mssql_trans (id int)");

            // The transaction's own statements run as they are in SP mode too.
            dal.CmdType = CmdType.SP;
            Assert.True(dal.BeginDistributedTrans());
            dal.CmdType = CmdType.SQL;
            dal.ExecNonQuery("insert into mssql_trans values (1)");
            dal.CmdType = CmdType.SP;
            Assert.True(dal.CommitDistributedTrans());
            dal.CmdType = CmdType.SQL;

            dal.BeginDistributedTrans();
            dal.ExecNonQuery("insert into mssql_trans values (2)");
            // Inside the transaction the same connection already counts the uncommitted row 2.
            Assert.Equal(2, dal.ExecInt("select count(*) from mssql_trans"));
            Assert.True(dal.RollbackDistributedTrans());
            Assert.False(dal.InTrans);

            // The client's own transactions too.
            dal.BeginTrans();
            dal.ExecNonQuery("insert into mssql_trans values (3)");
            dal.RollbackTrans();
            // Only row 1 is left, so both rollbacks discarded their rows 2 and 3 while the
            // committed row stayed.
            Assert.Equal("1", dal.ExecString("select string_agg(id::text, ',') from mssql_trans"));
        }

        [Fact]
        public void GetServerDateTimeInItsFormats()
        {
            // GetServerDateTime with no format returns text in this fixed pattern; the one-minute
            // window needs the server and the test machine to agree on local time.
            DateTime server = DateTime.ParseExact(CUtility.GetServerDateTime(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(server, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Matches(@"^\d{4}-\d\d-\d\d$", CUtility.GetServerDateTime(DateFormat.Date));
            Assert.Matches(@"^\d\d:\d\d:\d\d$", CUtility.GetServerDateTime(DateFormat.Time));
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", CUtility.GetServerDateTime(DateFormat.DateTime));
            // Time2 is a DateFormat member that GetServerDateTime refuses, naming it in the
            // message.
            Exception e = Assert.Throws<Exception>(() => CUtility.GetServerDateTime(DateFormat.Time2));
            Assert.Equal("GetSvrDateTime:Parameter error:Time2", e.Message);
        }

        [Fact]
        public void GetConfigValueReadsTheCodesValue()
        {
            // The row is stored under zh-tw, the language GetConfigValue must read here since it
            // takes only a code. The doubled quote makes the stored value O'Brien.
            new CDAL().ExecNonQuery("insert into pubConfigValue values ('zh-tw', 'TEST_CODE', 'O''Brien') on conflict (lang, code) do update set value = excluded.value");
            Assert.Equal("O'Brien", CUtility.GetConfigValue("TEST_CODE"));
            Assert.Equal("", CUtility.GetConfigValue("NO_SUCH_CODE"));
        }

        [Fact]
        public void GetSeqNoCountsUp()
        {
            // Resetting the counter to 0 makes the next two calls return 1 and 2; the counter
            // lives in the table, so it carries over between calls.
            new CDAL().ExecNonQuery("insert into SeqNo values ('TEST_SEQ', 0) on conflict (name) do update set seqno = 0");
            Assert.Equal("1", CUtility.GetSeqNo("TEST_SEQ"));
            Assert.Equal("2", CUtility.GetSeqNo("TEST_SEQ"));
            // An unknown sequence name throws instead of returning a number.
            Exception e = Assert.Throws<Exception>(() => CUtility.GetSeqNo("NO_SUCH_SEQ"));
            Assert.Equal("GetSeqNo:不能獲取順序號--NO_SUCH_SEQ.", e.Message);
        }
    }
}
