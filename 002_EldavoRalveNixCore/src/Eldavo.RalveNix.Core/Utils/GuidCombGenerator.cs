/*
 * Builds a GUID from random bytes and then overwrites its last six bytes with a timestamp. The
 * timestamp is two bytes of days since the base date and four bytes of time of day, counted in
 * units of about 3.33 ms.
 */
using System;

namespace Eldavo.RalveNix.Core.Utils
{
    // https://www.informit.com/articles/article.aspx?p=25862&seqNum=7
    public static class GuidCombGenerator
    {
        public static Guid Generate()
        {
            byte[] guidArray = Guid.NewGuid().ToByteArray();

            DateTime baseDate = new DateTime(1900, 1, 1);
            DateTime now = DateTime.Now;

            TimeSpan days = new TimeSpan(now.Ticks - baseDate.Ticks);
            TimeSpan msecs = now.TimeOfDay;

            byte[] daysArray = BitConverter.GetBytes(days.Days);
            byte[] msecsArray = BitConverter.GetBytes((long)(msecs.TotalMilliseconds / 3.333333));

            // On little-endian hosts, reversing puts the most significant byte first, so the
            // low-order bytes are the ones copied from each array's end.
            Array.Reverse(daysArray);
            Array.Reverse(msecsArray);

            Array.Copy(daysArray, daysArray.Length - 2, guidArray, guidArray.Length - 6, 2);
            Array.Copy(msecsArray, msecsArray.Length - 4, guidArray, guidArray.Length - 4, 4);

            return new Guid(guidArray);
        }
    }
}
