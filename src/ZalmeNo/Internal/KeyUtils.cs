/*
 * Renders a protobuf ByteString as uppercase hex, so the bytes 0A FF give "0AFF".
 */
using System;
using Google.Protobuf;

namespace ZalmeNo.Internal
{
    public static class KeyUtils
    {
        public static string ToKeyString(ByteString key)
        {
            return Convert.ToHexString(key.ToByteArray());
        }
    }
}
