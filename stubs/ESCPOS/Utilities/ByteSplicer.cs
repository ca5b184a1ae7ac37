// Stand-in for the ESCPOS receipt-printing package, which no registry serves: joins the command
// byte arrays that TerminalData (Helper/LogHelper.cs) builds, in argument order.
using System;

namespace ESCPOS.Utilities
{
    public static class ByteSplicer
    {
        public static byte[] Combine(params byte[][] arrays)
        {
            int length = 0;
            foreach (byte[] a in arrays)
            {
                length += a.Length;
            }
            byte[] result = new byte[length];
            int offset = 0;
            foreach (byte[] a in arrays)
            {
                Buffer.BlockCopy(a, 0, result, offset, a.Length);
                offset += a.Length;
            }
            return result;
        }
    }
}
