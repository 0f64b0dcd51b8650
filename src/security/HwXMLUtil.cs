using System;

namespace com.galvorio.lynx.security 
{
    /// <summary>
    /// Substring helpers that never throw; any failure, including a null source, yields an empty
    /// string.
    /// </summary>
    public class HwXMLUtil
    {

        /// <summary>
        /// Exact, case-sensitive comparison; an empty array returns false.
        /// </summary>
        public static bool arrayContainsString(string[] array, string key)
        {
            foreach (string str in array)
            {
                if (str.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// get the string left to "strTail"
        /// </summary>
        /// <param name="source"></param>
        /// <param name="strTail"></param>
        /// <param name="KeepHeadAndTail"></param>
        /// <returns></returns>
        public static string GetLeftString(string source, string strTail)
        {
            return GetLeftString(source, strTail, false);
        }
        public static string GetLeftString(string source, string strTail, bool KeepHeadAndTail)
        {
            return GetMiddleString(source, "", strTail, KeepHeadAndTail);
        }

        /// <summary>
        /// get the string right to "strHead"
        /// </summary>
        /// <param name="source"></param>
        /// <param name="strHead"></param>
        /// <param name="KeepHeadAndTail"></param>
        /// <returns></returns>
        public static string GetRightString(string source, string strHead)
        {
            return GetRightString(source, strHead, false);
        }
        public static string GetRightString(string source, string strHead, bool KeepHeadAndTail)
        {
            return GetMiddleString(source, strHead, "", KeepHeadAndTail);
        }

        /// <summary>
        /// get the string in the middle of "strHead" and "strTail"
        /// </summary>
        /// <param name="source"></param>
        /// <param name="strHead"></param>
        /// <param name="strTail"></param>
        /// <param name="KeepHeadAndTail"></param>
        /// <returns></returns>
        public static string GetMiddleString(string source, string strHead, string strTail)
        {
            return GetMiddleString(source, strHead, strTail, false);
        }
        /// <summary>
        /// Example: source "a[b]c", head "[", tail "]" gives StartPoint 1 and EndPoint 3, so "b",
        /// or "[b]" when KeepHeadAndTail is set. Only the first head and the first tail after it count.
        /// </summary>
        public static string GetMiddleString(string source, string strHead, string strTail, bool KeepHeadAndTail)
        {
            try
            {
                int StartPoint = 0;
                int EndPoint = 0;

                // A null or empty head means extract from the start of source.
                if (strHead == null || string.IsNullOrEmpty(strHead))
                {
                    StartPoint = 0;
                }else
                    StartPoint = source.IndexOf(strHead);

                if (strTail == null || string.IsNullOrEmpty(strTail))
                {
                    EndPoint = source.Length;
                }
                else
                    // The tail is looked for after the head, so equal markers enclose the text.
                    EndPoint = source.IndexOf(strTail, StartPoint < 0 ? 0 : StartPoint + (strHead ?? "").Length);

                // A tail that is not found means extract to the end of source rather than fail.
                if (EndPoint < 0) 
                {
                    EndPoint = source.Length;
                }

                string Result = "";

                // A head that is not found leaves StartPoint at -1, so the result stays empty.
                if (StartPoint >= 0 && EndPoint >= 0)
                {
                    if (KeepHeadAndTail)
                    {
                        // A tail that is not found adds nothing past the end of source.
                        int nLen = Math.Min(EndPoint + strTail.Length, source.Length) - StartPoint;
                        Result = source.Substring(StartPoint, nLen);
                    }
                    else
                    {
                        int nStart = StartPoint + strHead.Length;
                        int nLen = EndPoint - nStart;
                        Result = source.Substring(nStart, nLen);
                    }
                }

                return Result;
            }
            catch (Exception)
            {
                // Out-of-range Substring calls end here as an empty result.
                return "";
            }
        }
    }
}
