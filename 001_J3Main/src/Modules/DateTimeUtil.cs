/*
 * Computes month boundaries, day offsets and yyyy-MM-dd strings from a given date or from the
 * local clock, and reads the current time from an NTP server over UDP. Each ToString helper only
 * formats the DateTime returned by its matching overload. GetNetworkTimeSafe calls GetNetworkTime
 * on each server in turn and falls back to the local clock when every attempt throws.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace J3Main.Modules
{
    static class DateTimeUtil
    {
        public static DateTime FirstDayOfMonth(DateTime _date)
        {
            // Stepping back Day-1 days keeps the time of day. For example, day 17 at 14:05 minus
            // 16 days gives day 1 at 14:05.
            return _date.AddDays(-(_date.Day - 1));
        }
        public static DateTime FirstDayOfMonth()
        {
            return DateTime.Now.AddDays(-(DateTime.Now.Day - 1));
        }
        public static string FirstDayOfMonthToString(DateTime _date)
        {
            return FirstDayOfMonth(_date).ToString("yyyy-MM-dd");
        }
        public static string FirstDayOfMonthToString()
        {
            return FirstDayOfMonth().ToString("yyyy-MM-dd");
        }

        public static DateTime LastDayOfMonth(DateTime _date)
        {
            // AddMonths clamps the day to the next month's length, so subtracting that result's
            // day always lands on the last day of the original month. For example, Jan 31 becomes
            // Feb 28 in a non-leap year, and minus 28 days gives Jan 31. April 15 becomes May 15,
            // and minus 15 days gives April 30.
            return _date.AddMonths(1).AddDays(-(_date.AddMonths(1).Day));
        }
        public static DateTime LastDayOfMonth()
        {
            return DateTime.Now.AddMonths(1).AddDays(-(DateTime.Now.AddMonths(1).Day));
        }
        public static string LastDayOfMonthToString(DateTime _date)
        {
            return LastDayOfMonth(_date).ToString("yyyy-MM-dd");
        }
        public static string LastDayOfMonthToString()
        {
            return LastDayOfMonth().ToString("yyyy-MM-dd");
        }
        public static string AddDaysToString(DateTime _date, double _value)
        {
            return _date.AddDays(_value).ToString("yyyy-MM-dd");
        }
        public static string AddDaysToString(double _value)
        {
            return DateTime.Now.AddDays(_value).ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// The format applies only to formattable values such as DateTime. A string comes back
        /// unchanged, and null gives an empty string.
        /// </summary>
        public static string GetDate(object _date)
        {
            return string.Format("{0:yyyy-MM-dd}", _date);
        }

        public static DateTime GetNetworkTimeSafe()
        {
            string[] serverList = { "kr.pool.ntp.org", "time.windows.com" };
            // Servers are tried in array order, and the first successful reply wins.
            for (int i = 0; i < serverList.Length; i++)
            {
                try
                {
                    return GetNetworkTime(serverList[i]);
                }
                catch (System.Exception)
                {
                    // Any failure, whether DNS lookup, socket error or receive timeout, moves on
                    // to the next server.
                    continue;
                }
            }
            return DateTime.Now;  // 시스템 시간
        }
        // 참고 : http://stackoverflow.com/questions/1193955/how-to-query-an-ntp-server-using-c
        public static DateTime GetNetworkTime(string ntpServer)
        {
            var ntpData = new byte[48];
            ntpData[0] = 0x1B; //LeapIndicator = 0 (no warning), VersionNum = 3 (IPv4 only), Mode = 3 (Client Mode); see https://tools.ietf.org/html/rfc2030

            var addresses = Dns.GetHostEntry(ntpServer).AddressList;
            var ipEndPoint = new IPEndPoint(addresses[0], 123);
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(ipEndPoint);
                // Receive waits at most 3000 ms and then throws a SocketException, which
                // GetNetworkTimeSafe catches.
                socket.ReceiveTimeout = 3000;
                socket.Send(ntpData);
                // The reply overwrites the same 48-byte buffer that held the request.
                socket.Receive(ntpData);
                socket.Close();
            }

            // Bytes 40–47 hold the transmit timestamp as whole seconds and a 32-bit fraction
            // counted from 1900, stored in big-endian order. BitConverter reads them in machine
            // order, so they are swapped below.
            ulong intPart = (ulong)BitConverter.ToUInt32(ntpData, 40);
            ulong fractPart = (ulong)BitConverter.ToUInt32(ntpData, 44);

            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The fraction is scaled by 2^32. For example, fraction 0x80000000 gives 1000 × 2^31 /
            // 2^32 = 500 ms.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

            return networkDateTime.ToLocalTime();
        }


        // stackoverflow.com 간단계산
        static uint SwapEndianness(ulong x)
        {
            // Reverses the four bytes of the low 32 bits, so 0x11223344 becomes 0x44332211. Any
            // higher bits are dropped.
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
