/*
 * Tests the CUtility helpers that need no database: XML and INI settings files, folder lookups,
 * password and Base64 encoding, and SQL literal building. It also covers text, number and date
 * conversions, calendar arithmetic, list and string helpers, the error log and the messages raised
 * on bad input. NewTempDir gives each file-writing test a fresh folder, and CdalOdbcTests borrows
 * it for its missing-config case. Tests that change windir or the current folder restore it in
 * finally. That matters because the assembly attribute below makes all tests run one after another
 * against shared process state.
 */
using System;
using System.Data;
using System.IO;
using DralaRen;
using Xunit;

// CDAL and CUtility share windir, the current folder and one database: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DralaRen.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Each call creates a new folder under the system temp path, named with a dashless GUID so
        /// runs do not collide; the tests do not remove these folders.
        /// </summary>
        internal static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dralaren-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SettingsAndFolders()
        {
            string dir = NewTempDir();
            string file = Path.Combine(dir, "Config.xml");
            // A minimal Config.xml with one section holding two settings.
            File.WriteAllText(file, "<CONFIG><APP><DBTYPE>ODBC</DBTYPE><USERNAME>old</USERNAME></APP></CONFIG>");

            // XmlSetValue returns true on success and replaces only the named element; DBTYPE
            // beside it stays unchanged.
            Assert.True(CUtility.XmlSetValue("APP", "USERNAME", "new", file));
            Assert.Equal("new", CUtility.XmlGetValue("APP", "USERNAME", file));
            Assert.Equal("ODBC", CUtility.XmlGetValue("APP", "DBTYPE", file));

            // GetAppSettings reads the application's own settings, not the XML file above.
            Assert.Equal("yyyy-MM-dd HH:mm", CUtility.GetAppSettings("DateTimeFormat2"));
            string windir = Environment.GetEnvironmentVariable("windir");
            try
            {
                Environment.SetEnvironmentVariable("windir", dir);
                // GetWinDir returns whatever the windir environment variable holds at the time of
                // the call.
                Assert.Equal(dir, CUtility.GetWinDir());
            }
            finally
            {
                Environment.SetEnvironmentVariable("windir", windir);
            }
            Assert.Equal(Environment.SystemDirectory, CUtility.GetWinSysDir());
        }

        [Fact]
        public void IniFilesAndWindowsFolder()
        {
            string dir = NewTempDir();
            string file = Path.Combine(dir, "app.ini");
            // IniSetValue returns an empty string on success and error text on failure, and
            // creates the file when it is absent.
            Assert.Equal("", CUtility.IniSetValue("DB", "Server", "one", file));
            Assert.Equal("", CUtility.IniSetValue("Log", "Level", "2", file));
            Assert.Equal("", CUtility.IniSetValue("DB", "User", "sa", file));
            // Section and key match without regard to case, and writing an existing key also
            // replaces its name, so Server=one becomes server=two. New keys go to the end of their
            // section, and sections stay in the order first written.
            Assert.Equal("", CUtility.IniSetValue("db", "server", "two", file));
            Assert.Equal(new[] { "[DB]", "server=two", "User=sa", "[Log]", "Level=2" }, File.ReadAllLines(file));

            Assert.Equal("two", CUtility.IniGetValue("DB", "Server", file));
            Assert.Equal("2", CUtility.IniGetValue("Log", "Level", file));
            // A missing key or a missing file reads as an empty string rather than an error.
            Assert.Equal("", CUtility.IniGetValue("Log", "Server", file));
            Assert.Equal("", CUtility.IniGetValue("DB", "Server", Path.Combine(dir, "none.ini")));
            // Writing into a folder that does not exist returns a message instead of throwing.
            Assert.Equal("Write ini file error.", CUtility.IniSetValue("DB", "Server", "x", Path.Combine(dir, "none", "app.ini")));

            // GetWinDirOld gives the same folder as GetWinDir.
            Assert.Equal(CUtility.GetWinDir(), CUtility.GetWinDirOld());
        }

        [Fact]
        public void PasswordsAndEncodings()
        {
            Assert.Equal("/!y.!0", CUtility.Encrypt("secret"));
            // Decrypt reverses Encrypt, including spaces and punctuation.
            Assert.Equal("Pa55 word!", CUtility.Decrypt(CUtility.Encrypt("Pa55 word!")));
            Assert.Equal("YWJj", CUtility.ToBase64("abc"));
            Assert.Equal("abc", CUtility.FromBase64("YWJj"));
        }

        [Fact]
        public void SqlLiteralsAndConversions()
        {
            // ToSQL trims the text, doubles each quote and wraps it in quotes; null becomes an
            // empty literal.
            Assert.Equal("'O''Brien'", CUtility.ToSQL(" O'Brien "));
            Assert.Equal("''", CUtility.ToSQL(null));
            // The type name matches without regard to case. Numbers stay unquoted and an empty
            // number becomes 0. A date gains a midnight time and is quoted, while an empty date
            // becomes the keyword null.
            Assert.Equal("12.5", CUtility.ToSQL("12.5", "number"));
            Assert.Equal("0", CUtility.ToSQL("", "NUMBER"));
            Assert.Equal("'2024-03-05 00:00:00'", CUtility.ToSQL("2024-03-05", "DATE"));
            Assert.Equal("null", CUtility.ToSQL("", "DATE"));
            // Quote also trims the trailing space before quoting.
            Assert.Equal("'it''s'", CUtility.Quote("it's "));

            DateTime dt = new DateTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("2024-03-05", CUtility.DateToText(dt, DateFormat.Date));
            // DBNull gives empty text rather than an exception.
            Assert.Equal("", CUtility.DateToText(DBNull.Value, DateFormat.Date));
            Assert.Equal(new DateTime(2024, 3, 5), CUtility.TextToDate("2024-03-05"));
            Assert.Equal(dt, CUtility.TextToDate("2024-03-05 14:07:09"));
            // Blank text gives DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, CUtility.TextToDate(" "));

            Assert.Equal(0, CUtility.TextToInt(""));
            Assert.Equal(42, CUtility.TextToInt(" 42 "));
            Assert.Equal("42", CUtility.IntToText(42));
            // Worked: 1.23456 at 2 places gives 1.23, while 7 gives 7 with no trailing zeros.
            Assert.Equal("1.23", CUtility.DecimalToText(1.23456m, 2));
            Assert.Equal("7", CUtility.DecimalToText(7m, 2));
            // DBNull and blank text both become 0.
            Assert.Equal(0m, CUtility.ToDecimal(DBNull.Value));
            Assert.Equal(0m, CUtility.ToDecimal(" "));
            Assert.Equal(3.5m, CUtility.ToDecimal("3.5"));
            Assert.Equal(1, CUtility.BoolToInt(true));
            Assert.Equal(0, CUtility.BoolToInt(false));
            Assert.True(CUtility.IntToBool(1));
            // Only 1 maps to true; 2 is false, unlike the usual nonzero rule.
            Assert.False(CUtility.IntToBool(2));
            // Round rounds a half away from zero, not to even.
            Assert.Equal(1.23m, CUtility.Round("1.225", 2));
            // Below the half, 1.234 rounds down to 1.23.
            Assert.Equal(1.23m, CUtility.Round("1.234", 2));
        }

        [Fact]
        public void Dates()
        {
            // 2024 is a leap year, so its February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 1), CUtility.GetFirstDateOfMonth("2024-02-15"));
            Assert.Equal(new DateTime(2024, 2, 29), CUtility.GetLastDateOfMonth("2024-02-15"));
            Assert.Equal(new DateTime(2024, 12, 31), CUtility.GetLastDateOfMonth(new DateTime(2024, 12, 5)));

            // 2024-03-06 is a Wednesday; weeks run Sunday to Saturday.
            Assert.Equal(new DateTime(2024, 3, 3).ToString(), CUtility.GetFirstDateOfWeek("2024-03-06"));
            Assert.Equal(new DateTime(2024, 3, 9).ToString(), CUtility.GetLastDateOfWeek("2024-03-06"));
            // 2024-01-01 is a Monday: week 1 is its first six days, week 2 starts on Sunday the 7th.
            Assert.Equal(new DateTime(2024, 1, 1), CUtility.GetFirstDateOfWeek(2024, 1));
            Assert.Equal(new DateTime(2024, 1, 6), CUtility.GetLastDateOfWeek(2024, 1));
            Assert.Equal(new DateTime(2024, 1, 7), CUtility.GetFirstDateOfWeek(2024, 2));
            // Week 53 is cut off at the year's last day, a Tuesday, while GetLastDateOfWeek2 runs
            // on to the Saturday in the next year.
            Assert.Equal(new DateTime(2024, 12, 31), CUtility.GetLastDateOfWeek(2024, 53));
            Assert.Equal(new DateTime(2025, 1, 4), CUtility.GetLastDateOfWeek2(2024, 53));
            // The year's first Sunday opens week 2, so week numbers count Sunday-starting weeks,
            // with week 1 possibly short.
            Assert.Equal(2, CUtility.GetWeekOfYear("2024-01-07"));
            // Day numbers start at 0 for Sunday, so the given day, a Tuesday, gives 2.
            Assert.Equal(2, CUtility.GetWeekDayNo("2024-03-05"));
            // Quarter 2 starts on the first of April and quarter 3 ends on the last of September.
            Assert.Equal(new DateTime(2024, 4, 1), CUtility.GetFirstDateOfQuarter(2024, 2));
            Assert.Equal(new DateTime(2024, 9, 30), CUtility.GetLastDateOfQuarter(2024, 3));

            DateTime dt = new DateTime(2024, 3, 5, 14, 7, 9);
            // With no format given, the Date pattern is used.
            Assert.Equal("2024-03-05", CUtility.FormatDate(dt));
            Assert.Equal("14:07:09", CUtility.FormatDate(dt, DateFormat.Time));
            Assert.Equal("2024-03-05 14:07", CUtility.FormatDate(dt, DateFormat.DateTime2));
            // A format string naming a DateFormat member picks that pattern; any other string is
            // used as a .NET custom pattern.
            Assert.Equal("2024-03-05 14:07:09", CUtility.FormatDate(dt, "DateTime"));
            Assert.Equal("20240305", CUtility.FormatDate(dt, "yyyyMMdd"));
            // Empty input gives empty output.
            Assert.Equal("", CUtility.FormatDate("", "DATE"));
        }

        [Fact]
        public void ListsAndStrings()
        {
            // Two separators in a row leave one empty piece between them, and the separator may be
            // longer than one character.
            Assert.Equal(new[] { "a", "", "b" }, CUtility.Split("a||||b", "||"));
            Assert.Equal(new[] { "abc" }, CUtility.Split("abc", ","));
            // The list is split on commas unless another separator is given.
            Assert.True(CUtility.IsOneOf("b", "a,b,c"));
            Assert.False(CUtility.IsOneOf("d", "a,b,c"));
            Assert.True(CUtility.IsOneOf("b", "a;b", ";"));
            Assert.True(CUtility.InList("b", "a", "b"));
            Assert.False(CUtility.InList(3, 1, 2));
            // The object overload compares values, so the boxed 2.5m matches.
            Assert.True(CUtility.InList((object)2.5m, 1, 2.5m));
            // Choose counts from 0, so index 1 picks the second choice.
            Assert.Equal("y", CUtility.Choose(1, "x", "y"));

            DataTable dt = new DataTable();
            dt.Columns.Add("CODE");
            dt.Rows.Add("A");
            dt.Rows.Add("B");
            // FindRow returns the table's own row object, not a copy, and null when no row
            // matches.
            Assert.Same(dt.Rows[1], CUtility.FindRow(ref dt, "CODE", "B"));
            Assert.Null(CUtility.FindRow(ref dt, "CODE", "C"));

            // GetSubString splits on the separator and returns the piece at a zero-based index;
            // empty input gives empty text.
            Assert.Equal("key", CUtility.GetSubString("key=value", "=", 0));
            Assert.Equal("value", CUtility.GetSubString("key=value", "=", 1));
            Assert.Equal("", CUtility.GetSubString("", "=", 1));
            Assert.Equal("ababab", CUtility.Replicate("ab", 3));
            // Only a trailing separator is removed; text without it comes back unchanged.
            Assert.Equal("a,b", CUtility.RemoveLastString("a,b,", ","));
            Assert.Equal("a,b", CUtility.RemoveLastString("a,b", ";"));
            Assert.True(CUtility.IsNumeric("-1.5"));
            Assert.False(CUtility.IsNumeric("1x"));
            Assert.True(CUtility.IsDate("2024-02-29"));
            // IsDate rejects the 29th of February outside leap years.
            Assert.False(CUtility.IsDate("2023-02-29"));
            Assert.True(CUtility.IsDBNull(DBNull.Value));
            // null counts as DBNull, while an empty string does not.
            Assert.True(CUtility.IsDBNull(null));
            Assert.False(CUtility.IsDBNull(""));
            Assert.True(CUtility.HasTimePart("2024-03-05 10:00"));
            Assert.False(CUtility.HasTimePart("2024-03-05"));
        }

        [Fact]
        public void WriteLogAppendsToTheLogFile()
        {
            string dir = NewTempDir();
            // The current folder is moved to a fresh temp folder for the two writes and put back
            // in finally, since other tests share it.
            string cwd = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(dir);
                CUtility.WriteLog("first", "1");
                CUtility.WriteLog("second", "2");
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
            Assert.True(Directory.Exists(Path.Combine(dir, @"D:\test")));
            string[] lines = File.ReadAllLines(Path.Combine(dir, @"D:\test\ErrorLog.txt"));
            // Each call appends one line, ending with a comma, the message, a colon and the value.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(",first: 1", lines[0]);
            Assert.EndsWith(",second: 2", lines[1]);
        }

        [Fact]
        public void InvalidValuesRaiseTheLibrarysErrors()
        {
            // An invalid date given to ToSQL raises the same invalid-number message as a bad
            // number, while an unknown type name raises a parameter error.
            Assert.Contains("不是一個有效的數值", Assert.Throws<Exception>(() => CUtility.ToSQL("12a", "NUMBER")).Message);
            Assert.Contains("不是一個有效的數值", Assert.Throws<Exception>(() => CUtility.ToSQL("2024-13-01", "DATE")).Message);
            Assert.Contains("ToSQL:Parameter Error", Assert.Throws<Exception>(() => CUtility.ToSQL("x", "MONEY")).Message);
            // TextToDate and FormatDate reject bad text with different messages.
            Assert.Contains("is not a valid date/time value", Assert.Throws<Exception>(() => CUtility.TextToDate("soon")).Message);
            Assert.Contains("不是一個有效的數值", Assert.Throws<Exception>(() => CUtility.ToDecimal("abc")).Message);
            Assert.Contains("不是一個有效的日期/時間", Assert.Throws<Exception>(() => CUtility.FormatDate("abc", DateFormat.Date)).Message);
            // GetWeekDayNo returns -1 for bad text instead of throwing.
            Assert.Equal(-1, CUtility.GetWeekDayNo("abc"));
            // The first day of 1900 is treated as no date and gives empty text.
            Assert.Equal("", CUtility.DateToText(new DateTime(1900, 1, 1), DateFormat.DateTime));
        }

        [Fact]
        public void EmptyListsRaiseTheLibrarysErrors()
        {
            // The string, int and object overloads of InList, and Choose too, throw when given no
            // values to pick from.
            Assert.Contains("Must give parameters", Assert.Throws<Exception>(() => CUtility.InList("a", new string[0])).Message);
            Assert.Contains("Must give parameters", Assert.Throws<Exception>(() => CUtility.InList(1, new int[0])).Message);
            Assert.Contains("Must give parameters", Assert.Throws<Exception>(() => CUtility.InList((object)1, new object[0])).Message);
            Assert.Contains("Must give parameters", Assert.Throws<Exception>(() => CUtility.Choose(0)).Message);
        }
    }
}
