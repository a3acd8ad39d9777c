using System.Collections.Generic;

namespace AtsOptimumDtmChecksumManager
{
    public static class AtsOptimumDtmChecksumManager
    {
        /// <summary>
        /// SHA-256 hashes of the zip tool builds (minizip.exe) that may sit in the bin folder. The
        /// real tool is not available here: the one entry is the hash of the stand-in tool file that
        /// stubs/ ships.
        /// </summary>
        public static List<byte[]> PossibleExeHashKeys = new List<byte[]>
        {
            new byte[] { 103,136,173,202,31,54,47,48,212,4,75,17,223,109,253,140,87,197,154,213,33,205,106,7,227,63,129,150,202,98,69,169 },
        };
    }
}
