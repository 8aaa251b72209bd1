/*
 * Static helpers used across the program: reading and writing INI and XML settings, reversible
 * character shifting and Base64, text and number conversions, SQL literal building, and date and
 * week arithmetic. Date output goes through the FormatDate overloads, which use format strings
 * read once from the application settings into static fields. The week-number methods share one
 * convention: Sunday starts a week, and week 1 runs from January 1 to the first Saturday, as
 * GetWeekOfYear computes. The database helpers create a CDAL per call, set its command type, run
 * one command and close the connection.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Xml;
using System.Configuration;

namespace DralaRen
{
    /// <summary>
    /// CUtility 的摘要描述。
    /// </summary>
    public class CUtility
    {
        /// <summary>
        /// These format strings are read from appSettings once, during type initialization, so
        /// later edits to the config file are not seen. A missing key leaves the field null.
        /// </summary>
        private static string msDateFormat       = GetAppSettings("DateFormat");//@"yyyy-MM-dd";
        private static string msTimeFormat       = GetAppSettings("TimeFormat");//@"HH:mm:ss";
        private static string msDateTimeFormat   = GetAppSettings("DateTimeFormat");//@"yyyy-MM-dd HH:mm:ss";
        
        /// <summary>
        /// The "2" variants back the Time2 and DateTime2 choices of FormatDate(object, DateFormat).
        /// </summary>
        private static string msTimeFormat2      = GetAppSettings("TimeFormat2") ;//@"HH:mm";
        private static string msDateTimeFormat2  = GetAppSettings("DateTimeFormat2");//@"yyyy-MM-dd HH:mm";

        /// <summary>
        /// Native imports used by GetWinDirOld and the INI helpers. The StringBuilder buffers
        /// passed to them must be pre-sized because the callee writes into them.
        /// </summary>
        [DllImport("kernel32")] 
        private static extern int GetWindowsDirectory(StringBuilder lpBuffer, int nSize);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            string section,//要在其中查找條目的片段名
            string key,//欲獲取的項名
            string defaultstr,//如果沒有發現項名，則將此值賦給檢索到的項
            StringBuilder retval,//指向接收緩衝區的指針
            int size,//接收緩衝區的大小
            string filepath);//初始化文件的路徑名

        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(
            string section,//欲寫入的節名
            string key,//欲寫入的項名
            string val,//欲寫入的值
            string filepath);//欲寫入的初始化文件的路徑名

        #region 系統信息
        /// <summary>
        /// Resolves the Windows directory from the windir environment variable, so the result
        /// follows the process environment rather than an API call.
        /// </summary>
        public static string GetWinDir()
        {
            return System.Environment.GetEnvironmentVariable("windir");
        }
        // 獲取系統文件夾
        public static string GetWinSysDir()
        {
            return System.Environment.SystemDirectory;
        }
        
        /// <summary>
        /// Native counterpart of GetWinDir: the API fills a 255-character buffer, and the buffer's
        /// text becomes the result.
        /// </summary>
        public static string GetWinDirOld() 
        { 
            StringBuilder lpBuffer ; 
            lpBuffer=new StringBuilder(255) ; 
            GetWindowsDirectory(lpBuffer, 255); 
            return lpBuffer.ToString() ; 
        }
 
        public static string GetWinSysDirOld()
        {
            StringBuilder lpBuffer;
            lpBuffer = new StringBuilder(255);      
            return lpBuffer.ToString();
        }
        #endregion 
        
		#region INI File
		/// <summary>
        /// 讀取ini文件內容。 
        /// </summary>
		public static string IniGetValue(string psSection,string psKey,string psPathFile)
        {
            int   lRet;
            StringBuilder value = new StringBuilder(255);

            // The API returns the number of characters copied. Zero covers both a missing key and
            // an empty value, because the default is "", so callers cannot tell the two apart.
            // Values longer than the 255-character buffer come back truncated.
            lRet = CUtility.GetPrivateProfileString(psSection,psKey,"",value,255,psPathFile);
			if (lRet == 0) 
                return "";
            else
            {
                return value.ToString().Trim();   
            }
		}
		// 寫入初始化文件    
        /// <summary>
        /// 寫入ini文件一条值。
        /// </summary>
        /// <param name="psSection"></param>
        /// <param name="psKey"></param>
        /// <param name="psValue"></param>
        /// <param name="psPathFile"></param>
        /// <returns></returns>
        public static string IniSetValue(string psSection,string psKey,string psValue,string psPathFile)
		{
            // WritePrivateProfileString returns nonzero on success. An empty result therefore
            // means success, and any other text is the error message, so callers test for ""
            // rather than a bool.
            int RetVal  = CUtility.WritePrivateProfileString(psSection,psKey,psValue,psPathFile);
			if  (RetVal != 0) 
				return "" ;
			else 
                return "Write ini file error.";
		}
        #endregion

        #region XML File
        /// <summary>
        /// 讀取xml文件内容
        /// </summary>
        /// <param name="psAppName">配置節名</param>
        /// <param name="psKey">key值</param>
        /// <param name="psConfigFile">Xml文件名</param>
        /// <returns></returns>
        public static string XmlGetValue(string psAppName,string psKey,string psConfigFile)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            xmldoc.XmlResolver = null;
            xmldoc.Load(psConfigFile);
            // The XPath is built as /CONFIG/{section}/{key}, so section "Db" and key "Server"
            // select the Server element under CONFIG/Db. Names are inserted unescaped and must be
            // valid XPath steps. The element must already exist for a value to be read.
            XmlNode node = xmldoc.SelectSingleNode("/CONFIG/"+psAppName+"/" + psKey);
            return node.InnerText;
        }

        /// <summary>
        /// 寫入一條數據到xml檔
        /// </summary>
        /// <param name="psAppName">配置節名</param>
        /// <param name="psKey">key值</param>
        /// <param name="psKeyValue">value值</param>
        /// <param name="psConfigFile">xml文件名</param>
        /// <returns></returns>
        public static bool XmlSetValue(string psAppName,string psKey,string psKeyValue,string psConfigFile)
        {

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(psConfigFile);  
            XmlNode node = xmldoc.SelectSingleNode("/CONFIG/"+psAppName + "/" + psKey);
            // Only an existing element's text is replaced; no element is created. The whole
            // document is then saved back to the same path.
            node.InnerText = psKeyValue;
            xmldoc.Save(psConfigFile);
            // The result is true whenever no exception was thrown; failures surface as exceptions
            // from Load, the lookup or Save.
            return true ;
        }

        public static string GetAppSettings(string psKey)
        {
            // The indexer yields null for a key absent from appSettings, and the static format
            // fields inherit that null.
            return System.Configuration.ConfigurationSettings.AppSettings[psKey];
        }
        #endregion         
        
		#region encrypt and decrypt

		/// <summary>
		/// 把明文加密
		/// </summary>
		/// <param name="psPwd">輸入字符串</param>
		/// <returns>輸出字符串</returns>
        public static string Encrypt(string psPwd)
        {
            int n,pwdlen;
            string temp = "";

            pwdlen = psPwd.Length;

            for (n=0;n<pwdlen;n++)
            {
                int tempvar;

                tempvar = psPwd[n] ;

                // Code points 33–100 move up by 22 into 55–122, and 101–122 move down into 33–54.
                // The two ranges swap without overlap, which lets Decrypt undo the shift. Example:
                // 'a' (97) becomes 'w' (119), and 'z' (122) becomes '6' (54). Space and anything
                // outside 33–122 pass through unchanged, so the output always has the input's
                // length.
                if (tempvar > 32 && tempvar <= 100)  //( space - d )
                    tempvar = tempvar + 22;
                else if (tempvar > 100 && tempvar <= 122)  //(e -z )
                    tempvar = tempvar - 100 + 32;

                temp += ((char)tempvar).ToString() ;
            }
            return temp;
        }

		/// <summary>
		/// 把密文解密
		/// </summary>
		/// <param name="psPwd">輸入字符串</param>
		/// <returns>輸出字符串</returns>
        public static string Decrypt(string psPwd)
        {
            int n,pwdlen;
            string temp = "";
            pwdlen = psPwd.Length ;
            for (n=0;n<pwdlen;n++)
            {
                int tempvar;
                tempvar = psPwd[n];

                // Inverse of Encrypt: 55–122 moves down by 22, and 33–54 moves up into 101–122.
                // Example: 'w' (119) gives 'a' (97), and '6' (54) gives 100+54−32 = 122, 'z'.
                if (tempvar > 54 && tempvar <= 122)
                    tempvar = tempvar - 22;
                else if (tempvar > 32 && tempvar <= 54)
                    tempvar = 100 + tempvar - 32 ;
                temp += ((char)tempvar).ToString() ;
            }
            return temp;
        }

        public static string FromBase64(string ps64String)
        {
            // Invalid Base64 throws FormatException. Decoded bytes above 127 become '?' under
            // ASCII, so only ASCII text round-trips with ToBase64.
            byte[] ls_buffer = System.Convert.FromBase64String(ps64String);
            return System.Text.Encoding.ASCII.GetString(ls_buffer);
        }

        public static string ToBase64(string psClearString)
        {
            // Characters outside ASCII are encoded as '?' before Base64, so "é" comes back from
            // FromBase64 as "?".
            byte[] ls_buffer = System.Text.Encoding.ASCII.GetBytes(psClearString);
            return System.Convert.ToBase64String(ls_buffer);
        }
        #endregion

        public static int BoolToInt(bool pBool)
        {
            if (pBool)
                return 1;
            else 
                return 0;
        }

        public static bool IntToBool(int pInt)
        {
            // Only exactly 1 maps to true, so 2 or -1 give false. IntToBool(BoolToInt(b)) always
            // returns b, but not every int round-trips.
            if (pInt == 1)
                return true;
            else
                return false;
        }

        public static string DateToText(object poValue,DateFormat pFormat)
        {
            string ls_value;
           
            // DBNull and blank values give "" without any parsing.
            if (poValue is DBNull)
                return "";

            if (poValue.ToString().Trim() == "")
                return "";

            if (IsDate(poValue))
            {
                // The value is first rendered in a fixed pattern so placeholder dates are
                // recognised regardless of the configured formats.
                ls_value = FormatDate(poValue,"yyyy-MM-dd HH:mm:ss");
                // 1900-01-01, 1753-01-01 and 0001-01-01 at midnight count as "no date" and show as
                // empty. The same days with a nonzero time are formatted normally.
                if (ls_value == "1900-01-01 00:00:00" || ls_value == "1753-01-01 00:00:00" ||ls_value =="0001-01-01 00:00:00")
                {
                    return "";
                }
                else
                {
                    return FormatDate(poValue,pFormat);
                }
            }
            else
                return "";
        }

        public static DateTime TextToDate(string  psValue)
        {
            string ls_value = psValue.Trim();
            // Blank input returns DateTime.MinValue, which DateToText shows as "" and ToSQL with
            // "DATE" turns into null.
            if (ls_value.Trim() == "")
                return DateTime.MinValue;

            if (IsDate(ls_value))
            {
                // Midnight is appended only when the text has neither a space nor a colon, so
                // "2003-05-01" becomes "2003-05-01 00:00:00".
                if (ls_value.IndexOf(" ") == -1)
                {
                    if (ls_value.IndexOf(":") == -1)
                    {
                        ls_value += " 00:00:00" ;
                    }
                }
                // Parsing uses the current culture, so a text like "01/02/2003" reads as January
                // or February depending on locale.
                return Convert.ToDateTime(ls_value);   
            }
            else
                throw new Exception("The value:"+ls_value+" is not a valid date/time value!");
        }

        public static string Quote(string psValue)
        {
            // Each single quote is doubled before wrapping, so O'Neil becomes 'O''Neil'. The trim
            // runs after the replacement, so outer spaces are dropped.
            string ls_value = psValue.Replace("'","''") ;
            return "'"+ls_value.Trim()+"'";
        }

        public static string ToSQL(object poValue,params string[] psType)
        {
            string ls_type,ls_value;

            string ls_ret = "";
            DateTime ldt;
            if (poValue == null) 
                ls_value = "";
            else
            {
                // DBNull's text is empty, so a DBNull value is handled like a blank one: '' for
                // STRING, null for DATE and 0 for NUMBER.
                ls_value = poValue.ToString().Trim();
            }
            
            // Only the first element of psType is read, and it is upper-cased, so "date" works;
            // with no type the value is treated as STRING.
            if (psType.Length == 0)
            {
                ls_type = "STRING";
            }
            else
            {
                ls_type = psType[0].ToUpper();
            }
            
            if  (ls_type == "NUMBER")
            {
                // Blank numbers pass through and become 0 below. Non-blank numbers must pass
                // IsNumeric and are emitted as typed after trimming, so " 12.50 " gives 12.50.
                if (ls_value != "" && !IsNumeric(ls_value))
                    throw new Exception("值:"+ls_value+" 不是一個有效的數值!");

                
            }
            else if (ls_type == "DATE")
            {
                if (ls_value != "")
                {
                    if (!IsDate(ls_value))
                    {
                        throw new Exception("值:"+ls_value+" 不是一個有效的數值!");
                    }
                    // Valid dates are normalised to yyyy-MM-dd HH:mm:ss, so "2003/5/1" gives
                    // '2003-05-01 00:00:00'. DateTime.MinValue becomes empty and then null.
                    ldt = DateTime.Parse(ls_value);
                    ls_value = ldt.ToString("yyyy-MM-dd HH:mm:ss") ;
                    if (ls_value == "0001-01-01 00:00:00")
                    {
                        ls_value = "";
                    }
                }
            }
            else if (ls_type == "STRING")
            {
                // Only STRING values get quote doubling; a formatted DATE holds only digits,
                // dashes, colons and a space.
                ls_value = ls_value.Replace("'","''");
            }
            if (ls_value == "")
            {
                switch (ls_type)
                {
                    case "STRING":
                        ls_ret = "''";
                        break;
                    case "DATE" :
                        ls_ret = "null";
                        break;
                    case "NUMBER":
                        ls_ret = "0";
                        break;
                    // Any other type name, such as "BOOL", reaches this default or the one below
                    // and throws.
                    default:
                        throw new Exception("ToSQL:Parameter Error:"+psType);
                }

            }
            else
            {
                switch (ls_type)
                {
                    case "STRING":
                        ls_ret = "'"+ls_value+"'";
                        break;
                    case "DATE" :
                        ls_ret = "'"+ls_value+"'";
                        break;
                    case "NUMBER":
                        ls_ret = ls_value;
                        break;
                    default:
                        throw new Exception("ToSQL:Parameter Error:"+psType);
                }
            }
            return ls_ret;
        }

        public static int TextToInt(string psValue)
        {
            // Blank gives 0. Other text must be a whole number for Convert.ToInt32, so "1.5" or
            // "abc" throw FormatException.
            string ls_value = psValue.Trim();
            if (ls_value == "")
                return 0;
            else
            {
                return Convert.ToInt32(ls_value);
            }
        }

        public static string IntToText(int pnValue)
        {
            return pnValue.ToString();
        }

        public static string DecimalToText(object poValue,int pnFractionalCount)
        {
            string ls_value = poValue.ToString() ;
            // The format keeps at least one integer digit and up to pnFractionalCount decimals,
            // dropping trailing zeros. A count of 2 gives "0.##", so 3.14159 → "3.14", 2.50 →
            // "2.5" and 3 → "3".
            string fmt = "0."+ Replicate("#",pnFractionalCount);
            // The original value is formatted, so the custom pattern only applies to numeric
            // types; a string is not IFormattable and comes out as-is.
            return System.String.Format("{0:"+fmt+"}",poValue);
        }

        public static decimal ToDecimal(object poValue)
        {
            
            // DBNull and blank give 0 instead of throwing. Other values must pass IsNumeric and
            // are converted with the current culture.
            if (poValue is DBNull)
                return 0;
            
            if (poValue.ToString().Trim() == "")
                return 0;

            if (IsNumeric(poValue))
                return  Convert.ToDecimal(poValue);
            else
            {
                throw new Exception("值:"+poValue.ToString()+" 不是一個有效的數值!");
            }
        }
        /// <summary>
        /// Unlike String.Split, the delimiter is a whole string matched literally, and empty pieces
        /// are kept. "a,,b" with "," gives {"a","","b"}, "a," gives {"a",""}, and text without the
        /// delimiter gives a one-element array.
        /// </summary>
        public static String[] Split(String psSource, String psDelimeter) 
        {
            System.Collections.ArrayList oArrayList = new System.Collections.ArrayList(); 
            String ls_small;
            Int32 idx;
    
            idx = psSource.IndexOf(psDelimeter);
            if (idx < 0)
            {
                oArrayList.Add(psSource);
            }

            while ( idx >=0) 
            {
                ls_small = psSource.Substring(0, idx);	
                oArrayList.Add(ls_small);
                // Cutting past the whole delimiter and searching the remainder again makes
                // multi-character delimiters work, so "a::b" with "::" gives {"a","b"}.
                psSource = psSource.Substring(idx+psDelimeter.Length);
                idx = psSource.IndexOf(psDelimeter);
                // The tail after the last delimiter is added once no further match exists.
                if (idx == -1)
                {
                    oArrayList.Add(psSource);
                }
            }
            
            return (String[])oArrayList.ToArray(typeof(String));
        }

        public static bool HasTimePart(string psDateString)
        {
            // Only a space counts as a time part, so "2003-01-01T10:00" or "10:00" alone return
            // false.
            if (psDateString.IndexOf(" ") >= 0)
                return true;
            else
                return false;
        }

        public static DateTime GetFirstDateOfMonth(object poDate)
        {
            DateTime ldt_date = Convert.ToDateTime(poDate);
            int      ln_month = ldt_date.Month;
            string   ls_year;

            ls_year = ldt_date.Year.ToString();
            // Year and month are re-parsed as text like "2004-2-01", so the result is the first of
            // the month at midnight whatever time poDate carried.
            return Convert.ToDateTime(ls_year+"-"+ln_month.ToString()+"-01");
        }
        
        public static DateTime GetLastDateOfMonth(object poDate)
        {
            DateTime ldt_date = Convert.ToDateTime(poDate);
            DateTime ldt_ret;
            int      ln_month = ldt_date.Month;
            string   ls_year;

            ls_year = ldt_date.Year.ToString();
            // For months 1–11, the first of the next month minus one day gives the last day:
            // 2004-02-15 → 2004-03-01 − 1 day = 2004-02-29. December is fixed at the 31st because
            // month 13 cannot be built. The result is at midnight.
            if (ln_month != 12)
            {
                string ls_tmp = (ln_month+1).ToString();
                ldt_ret = Convert.ToDateTime(ls_year+"-"+ls_tmp+"-01").Subtract(new TimeSpan(1,0,0,0));
            }
            else
                ldt_ret = Convert.ToDateTime(ls_year+"-12"+"-31");
            
            return ldt_ret;
        }
        
        public static string GetFirstDateOfWeek(object poDate)
        {
            DateTime dt = Convert.ToDateTime(poDate);
            DateTime dt1;
            // DayOfWeek counts Sunday as 0, so subtracting it steps back to that week's Sunday:
            // Wednesday 2003-01-01 (3) gives 2002-12-29. The time of day is kept, and the result
            // is a current-culture string.
            int li = (int)dt.DayOfWeek ;
            TimeSpan ts = TimeSpan.FromDays(li);
            dt1 = dt.Subtract(ts);

            return dt1.ToString();
        }
        
        public static string GetLastDateOfWeek(object poDate)
        {
            DateTime dt = Convert.ToDateTime(poDate);
            DateTime dt1;
            int li = (int)dt.DayOfWeek ;
            // Adding 6 minus the weekday reaches Saturday: from Wednesday 2003-01-01, 6−3 = 3 days
            // gives 2003-01-04.
            TimeSpan ts = TimeSpan.FromDays(6-li);
            dt1 = dt.Add(ts);
            return dt1.ToString();
        }

        public static DateTime GetFirstDateOfWeek(int pnYear,int pnWeekNo)
        {
            string ls_tmp;
            DateTime dtRet;
            // 一年中，周數為1的狀況，直接返回 yyyy-01-01,
            // 在年曆的顯示中，這個週對應的長度可能超過了7天
            if (pnWeekNo == 1)
            {
                ls_tmp = pnYear.ToString()+"-01-01";
                dtRet = Convert.ToDateTime(ls_tmp);
            }
            else
            {
                // 1.先取得一年中首週的週數，如 2003-01-01對應的週數是1，
                // 但 2004-01-01對應的週數是2，
                DateTime dtTmp = Convert.ToDateTime(pnYear.ToString()+"-01-01");
                // nMon is the number of days from January 1 to the Sunday that starts week 2. For
                // 2003, January 1 is a Wednesday (3), so nMon is 4: week 2 starts 2003-01-05 and
                // week 3 starts 2003-01-12. When January 1 is a Sunday, nMon is 7 and week 1 spans
                // a full seven days.
                int nMon   = 7-Convert.ToInt32(dtTmp.DayOfWeek);


                dtRet = dtTmp.AddDays(nMon+(pnWeekNo-2)*7);
            }


            return dtRet;
        }

        public static DateTime GetLastDateOfWeek(int pnYear,int pnWeekNo)
        {
            // The week ends the day before the next week starts. The last week of 2003 starts
            // 2003-12-28, so its raw end is 2004-01-03, which is clipped to 2003-12-31 to keep the
            // range inside the year.
            DateTime dtTmp = GetFirstDateOfWeek(pnYear,pnWeekNo +1);
            DateTime dtRet = dtTmp.AddDays(-1);
            if (dtRet.Year > pnYear)
            {
                dtRet = Convert.ToDateTime(pnYear.ToString()+"-12-31");
            }

            return dtRet;
        }

        public static DateTime GetLastDateOfWeek2(int pnYear,int pnWeekNo)
        {
            // Same calculation without clipping, so the last week of 2003 ends on 2004-01-03, a
            // full Sunday-to-Saturday span.
            DateTime dtTmp = GetFirstDateOfWeek(pnYear,pnWeekNo +1);
            DateTime dtRet = dtTmp.AddDays(-1);
            return dtRet;
        }

        public static int GetWeekOfYear(object poDate)
        {
            int nWeek;
            DateTime dt = Convert.ToDateTime(poDate);
            Calendar oCalendar = CultureInfo.CurrentCulture.Calendar;

            // FirstDay with Sunday starts week 1 on January 1 and each later week on a Sunday,
            // matching GetFirstDateOfWeek(int, int): 2003-01-05 is week 2.
            nWeek = oCalendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            return nWeek;
        }

        // 由長日期獲得該日期所對應的星期數，如果錯誤，則返回-1；
        public static int GetWeekDayNo(string psDate)
        {
            int nWeekday = -1;
            try
            {
                // Parse failures are swallowed and leave -1; otherwise Sunday gives 0 through
                // Saturday 6.
                DateTime dt= DateTime.Parse(psDate);
                Calendar oCalendar = CultureInfo.CurrentCulture.Calendar;
                nWeekday = (int)oCalendar.GetDayOfWeek(dt);
            }
            catch
            {
            }
            return nWeekday;
        }

        public static DateTime GetFirstDateOfQuarter(int pnYear,int pnQuarterNo)
        {
            string ls_tmp="";
            // Quarter numbers outside 1–4 leave the text empty, so Convert.ToDateTime throws
            // FormatException.
            switch (pnQuarterNo)
            {
                case 1 :
                    ls_tmp = pnYear.ToString()+"-01-01";
                    break;
                case 2 :
                    ls_tmp = pnYear.ToString()+"-04-01";
                    break;
                case 3 :
                    ls_tmp = pnYear.ToString()+"-07-01";
                    break;
                case 4 :
                    ls_tmp = pnYear.ToString()+"-10-01";
                    break;

            }
            return Convert.ToDateTime(ls_tmp);
        }

        public static DateTime GetLastDateOfQuarter(int pnYear,int pnQuarterNo)
        {
            string ls_tmp="";
            // As in GetFirstDateOfQuarter, quarter numbers outside 1–4 leave the text empty and
            // the conversion throws.
            switch (pnQuarterNo)
            {
                case 1 :
                    ls_tmp = pnYear.ToString()+"-03-31";
                    break;
                case 2 :
                    ls_tmp = pnYear.ToString()+"-06-30";
                    break;
                case 3 :
                    ls_tmp = pnYear.ToString()+"-09-30";
                    break;
                case 4 :
                    ls_tmp = pnYear.ToString()+"-12-31";
                    break;
            }
            return Convert.ToDateTime(ls_tmp);
        }

        public static string Replicate(string psStr,int pnCount)
        {
            string ls_retVal = "";
            long i ;
            // Counts of zero or less give "", and Replicate("#", 3) gives "###"; each pass builds
            // a new string.
            for (i=1;i<=pnCount;i++)
                ls_retVal += psStr;
            return ls_retVal;
        }
        
        public static string RemoveLastString(string psFullStr,string psEndString)
        {
            // Only one trailing occurrence is removed, so ("a,b,,", ",") gives "a,b,". An empty
            // psEndString always matches and leaves the text unchanged.
            if (psFullStr.EndsWith(psEndString))
                return psFullStr.Substring(0,psFullStr.Length - psEndString.Length);
            else
                return psFullStr;
        }
        
        public static bool IsNumeric(object pValue)
        {
            try
            {
                // Anything Convert.ToDecimal accepts counts as numeric, including current-culture
                // text with thousands separators or surrounding spaces. Any exception means false.
                Convert.ToDecimal(pValue);
            }
            catch 
            {
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Unlike the other helpers, this is an instance method. Every character must be a Unicode
        /// numeric, so "-1" and "1.5" fail while an empty string passes.
        /// </summary>
        private bool isNumeric2(string value)
        {
            foreach (char c in value)
            {
                if(!Char.IsNumber(c))
                    return false;
            }

            return true;
        }

        private static bool IsNumeric3(string str)
        {
            // The pattern takes an optional leading minus, digits, an optional dot and optional
            // digits. "-3.25" and "12." match, while ".5", "+1" and "1e3" do not. A new Regex is
            // built on each call.
            System.Text.RegularExpressions.Regex reg1
                = new System.Text.RegularExpressions.Regex(@"^[-]?\d+[.]?\d*$");
            return reg1.IsMatch(str);
        }
        
        public static bool IsDate(object pValue)
        {
            try
            {
                // Parsing uses the current culture, and any conversion exception means the value
                // is not a date.
                Convert.ToDateTime(pValue);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool IsDBNull(object pValue)
        {
            if ( pValue == null || pValue == DBNull.Value )
                return true;
            else
                return false;
        }
        /// <summary>
        /// 以逗號為分隔符
        /// </summary>
        /// <param name="psParam"></param>
        /// <param name="psParams"></param>
        /// <returns></returns>
        public static bool IsOneOf(string psParam,string psParams)
        {
            bool    flag = false;
            // Matching is exact and case-sensitive with no trimming: "b" is found in "a,b,c" but
            // not in "a, b".
            string[] lsParamsArr = psParams.Split(',');
            foreach (string ls_s in lsParamsArr )
            {
                if (ls_s == psParam )
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// 指定分隔符
        /// </summary>
        /// <param name="psParam"></param>
        /// <param name="psParams"></param>
        /// <param name="psDelimiter"></param>
        /// <returns></returns>
        public static bool IsOneOf(string psParam,string psParams,string psDelimiter)
        {
            bool    flag = false;
            // Each character of psDelimiter is a separate separator, so ";|" splits "a;b|c" into
            // a, b and c.
            char[]  lcDelimiter = psDelimiter.ToCharArray() ;
            string[] lsParamsArr = psParams.Split(lcDelimiter);
            foreach (string ls_s in lsParamsArr )
            {
                if (ls_s == psParam )
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        public static bool InList(string pParam,params string[] pArr)
        {
            bool flag = false;
            // An empty list throws rather than returning false, and comparison is ordinal and
            // case-sensitive.
            if (pArr.Length == 0)
                throw new Exception("CUtility.InLis:Must give parameters.");

            foreach (string s in pArr)
            {
                if (s == pParam )
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        public static bool InList(int pParam, params int[] pArr)
        {
            bool flag = false;
            if (pArr.Length == 0)
                throw new Exception("CUtility.InLis:Must give parameters.");

            foreach (int i in pArr)
            {
                if (i == pParam )
                {
                    flag = true;
                    break;
                }
            }
            return flag ;
        }

        public static bool InList(object pParam, params object[] pArr)
        {
            bool flag = false;
            if (pArr.Length == 0)
                throw new Exception("CUtility.InLis:Must give parameters.");

            foreach (object i in pArr)
            {
                // Equals is called on each list item, so boxed types must match: InList(1, 1L) is
                // false because a boxed long never equals a boxed int.
                if (i.Equals(pParam))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        public static object Choose(int pnIndex, params object[] pArr)
        {
            if (pArr.Length == 0)
                throw new Exception("CUtility.Choose:Must give parameters.");

            // The index is zero-based, and an out-of-range index throws IndexOutOfRangeException.
            return pArr[pnIndex];
        }

        public static DataRow FindRow(ref DataTable pdt,string psColName,string psValue)
        {
            bool    found = false;
            DataRow dr    = null;
            foreach (DataRow loDr in pdt.Rows)
            {
                // Cells are compared through their text, so a DBNull cell matches "" and the
                // number 5 matches "5". The first matching row wins, and null means no match.
                if (loDr[psColName].ToString() == psValue)
                {
                    found = true;
                    dr = loDr;
                    break;
                }
            }
            if (found)
                return dr;
            else 
                return null;
        }

		/**********************************************************************
		功    能：截取字符串
		輸入參數：string strSource
		         string strFlag
		         int oneORzero

		返回值:  剩下的字符串
		***********************************************************************/
		public static string GetSubString(string strSource,string strFlag,
                int oneORzero)
		{
			int len;
            if(strSource.Length == 0)
            {
                return "";
            }
            len = strSource.IndexOf(strFlag);
			//是否截取前半部分
            if(oneORzero == 0)
            {
				// oneORzero 0 returns the text before the first occurrence of strFlag, so
				// ("key=val", "=", 0) gives "key".
				return strSource.Substring(0,len);
			}
            else
            {
				// Any other oneORzero skips exactly one character past the start of the match, so
				// ("key=val", "=", 1) gives "val".
				return strSource.Substring(len+1);
			}
		}


        public static void WriteLog(string psVarName,string psVarValue)
        {
            StreamWriter LogstreamWriter;
            string logPath = @"D:\test\ErrorLog.txt";
            
            if (!Directory.Exists(@"D:\test"))
            {
                Directory.CreateDirectory(@"D:\test");
            }
            
            // Each call appends one UTF-16 line "time,name: value" to the fixed path, creating the
            // folder first when needed, and closes the file.
            LogstreamWriter=new StreamWriter(logPath,true,Encoding.Unicode);
            LogstreamWriter.WriteLine(System.DateTime.Now.ToString() +
                                    "," +psVarName+": "+ psVarValue);
            LogstreamWriter.Flush();
            LogstreamWriter.Close();
        }

        public static decimal Round(string psValue,int pnScale)
        {
            decimal dc = decimal.Parse(psValue);
            // Parsing uses the current culture. AwayFromZero rounds 2.345 at scale 2 to 2.35 and
            // -2.345 to -2.35, where banker's rounding would give 2.34.
            return Decimal.Round(dc,pnScale,MidpointRounding.AwayFromZero);
        }

        public static string FormatDate(object poValue)
        {
            // The value is turned into text and parsed again, so a DateTime input makes a
            // current-culture round trip. "" returns "", and other unparsable text throws.
            string ls_value = poValue.ToString();
            DateTime dt;

            if (ls_value == "")
            {
                return "";
            }
            
            if (!IsDate(ls_value))
            {
                throw new Exception("值:"+poValue.ToString()+" 不是一個有效的日期/時間!");
            }
            
            dt = Convert.ToDateTime(ls_value);

            return System.String.Format("{0:"+msDateFormat+"}",dt);        
        }

        public static string FormatDate(object poValue,DateFormat pFormat)
        {
            string ls_value = poValue.ToString();
            DateTime dt;
            string ls_ret;

            if (ls_value == "")
            {
                return "";
            }
            
            if (!IsDate(ls_value))
            {
                throw new Exception("值:"+poValue.ToString()+" 不是一個有效的日期/時間!");
            }
            
            dt = Convert.ToDateTime(ls_value);

            ls_ret = "";
            // Enum values other than the five listed leave the result "".
            switch (pFormat)
            {
                case DateFormat.Date:
                    ls_ret = System.String.Format("{0:"+msDateFormat+"}",dt);
                    break; 
                case DateFormat.Time:
                    ls_ret = dt.ToString(msTimeFormat);
                    break;
                case DateFormat.DateTime:
                    ls_ret = dt.ToString(msDateTimeFormat);
                    break;
                case DateFormat.Time2:
                    ls_ret = dt.ToString(msTimeFormat2);
                    break;
                case DateFormat.DateTime2:
                    ls_ret = dt.ToString(msDateTimeFormat2);
                    break;
            }
            return ls_ret;
        }

        public static string FormatDate(object poValue ,string psFormat)
        {
            string ls_value = poValue.ToString();
            string ls_ret ;
            DateTime dt;

            if (ls_value == "")
            {
                return "";
            }
            if (!IsDate(ls_value))
            {
                throw new Exception("值:"+poValue.ToString()+" 不是一個有效的日期/時間!");
            }

            dt = Convert.ToDateTime(ls_value);
            // "DATE" and "DATETIME", in any case, select the configured patterns. Anything else is
            // a .NET custom format, so "yyyy/MM" gives "2003/05".
            if (psFormat.ToUpper() == "DATE")
            {
                ls_ret = dt.ToString(msDateFormat);
            }
            else if (psFormat.ToUpper() == "DATETIME")
            {
                ls_ret = dt.ToString(msDateTimeFormat);
            }
            else
            {
                ls_ret = dt.ToString(psFormat);
            }
            return ls_ret;
        }

        public static string GetServerDateTime(params DateFormat[] pFormat )
        {
            string  ls_retDate,ls_sql;
            CDAL    oDbh = new CDAL();
            
            // The time comes from the database server, not the local clock, and the cast below
            // requires the scalar to be a DateTime.
            ls_sql = "select getdate()";
            oDbh.CmdType = CmdType.SQL;
            DateTime dt = (DateTime)oDbh.ExecScalar(ls_sql) ;
            oDbh.CloseConn();

            if (pFormat.Length > 0)
            {
                switch (pFormat[0])
                {
                    case DateFormat.Date:
                        ls_retDate = dt.ToString(msDateFormat);
                        break;
                    case DateFormat.Time:
                        // Time uses a fixed pattern rather than msTimeFormat, while Time2 and
                        // DateTime2 reach the default and throw.
                        ls_retDate = dt.ToString(@"HH:mm:ss");
                        break;
                    case DateFormat.DateTime:
                        ls_retDate = dt.ToString(msDateTimeFormat);
                        break;
                    default :
                        throw new Exception("GetSvrDateTime:Parameter error:"+pFormat[0].ToString());
                }
            }
            else
            {
                // Without a format argument, the configured date-time pattern is used.
                ls_retDate = dt.ToString(msDateTimeFormat);
            }

            return ls_retDate;
        }


        public static string GetConfigValue(string psConfigCode)
        {
            string ls_value;
            
            CDAL    oDbh = new CDAL();
            oDbh.CmdType = CmdType.SP;
            // The config code is passed as a quoted literal, so AB'C becomes 'AB''C'; the other
            // two arguments are fixed literals.
            ls_value = oDbh.ExecString("pubConfigValueSelDel_sp","'zh-tw'","'GET_SINGLE_VALUE'",Quote(psConfigCode));
            oDbh.CloseConn();

            return ls_value;
        }

        public static string GetSeqNo(string psSeqNoName)
        {
            CDAL    oDbh = new CDAL();
            
            try
            {
                oDbh.CmdType=CmdType.SP;
                // The sequence name is appended to the command text unquoted.
                string ls_ret =(string)oDbh.ExecScalar("GetSeqno_sp  "+psSeqNoName);
                // An empty result throws, and the finally block closes the connection on both the
                // return and the throw paths.
                if (ls_ret != "")
                    return ls_ret;
                else
                    throw new Exception("GetSeqNo:不能獲取順序號--"+psSeqNoName+".");
            }
            finally
            {
                oDbh.CloseConn();
            }
        }

    }
}
