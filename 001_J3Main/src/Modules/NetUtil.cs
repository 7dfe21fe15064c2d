/*
 * Sends a form-encoded HTTP POST and returns the response body as text, and separately extracts
 * one named value from a semicolon-delimited reply. A failed POST is passed to
 * GMod.ExceptionCommon and comes back as an empty string, the same result as an empty body.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace J3Main.Modules
{
    class NetUtil
    {
        static public string GetWebPostResult(string _url, string _postdata, Encoding _writeEncode, Encoding _readEncode)
        {
            string result = string.Empty;
            try
            {
                byte[] sendData = _writeEncode.GetBytes(_postdata);
                WebRequest webReq = WebRequest.Create(_url);
                webReq.Method = "POST";
                webReq.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the encoded byte count, not the character count of
                // _postdata.
                webReq.ContentLength = sendData.Length;
                // The body must be written and the stream closed before GetResponse is called.
                Stream sendStream = webReq.GetRequestStream();
                sendStream.Write(sendData, 0, sendData.Length);
                sendStream.Close();

                WebResponse webResp = webReq.GetResponse();
                Stream respStream = webResp.GetResponseStream();
                StreamReader sr = new StreamReader(respStream, _readEncode);
                result = sr.ReadToEnd();

                sr.Close();
                respStream.Close();
                webResp.Close();
            }
            catch (Exception ex)
            {
                GMod.ExceptionCommon(ex, true, "");
                return string.Empty;
            }
            return result;
        }

        // 끝에 대한 "확인" 은 안함, 별도로 확인 필요
        static public string WebResultParseData(string resultAllText, string skey)
        {
            // The key must be preceded by ';', so a key at the very start of the text is not
            // found. For example, with "ok;name=abc;id=7" and key "name", the match is at 2, start
            // becomes 8, end is the ';' at 11, and the method returns "abc".
            int startIdx = resultAllText.IndexOf(string.Format(";{0}=", skey));
            if (startIdx == -1) return string.Empty;
            startIdx += skey.Length + 2; //; = , 문자 len(1+1)

            if (startIdx >= resultAllText.Length) return string.Empty;
            int endIdx = resultAllText.IndexOf(";", startIdx);
            // The last value needs no trailing ';' because it runs to the end of the text.
            if (endIdx == -1) endIdx = resultAllText.Length;
            //2010-0-6 마지막 로직추가, 비어 있을떈 Null 아닌 비워서 리턴
            if (startIdx == endIdx) return string.Empty;
            return resultAllText.Substring(startIdx, (endIdx - startIdx));
        }

    }
}
