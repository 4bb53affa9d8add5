/*
 * Carries a search outcome: whether a key matched, and a 1-based cell index.
 */
using System;

namespace ChannelPointRecorder
{
    class IsFound
    {
        public bool Found { get; set; }
        public int Index { get; set; }
        
        public IsFound(bool b, int i)
        {
            this.Found = b;
            this.Index = i;
        }
    }
}
