/*
 * Holds one word with its word type and a writable extra flag that starts at 0.
 */
using System;

namespace Ease.Helpers
{
    public class WordSegment
    {
        public readonly string Word;
        public readonly WordType Type;
        public Int32 ExFlag;

        public WordSegment(string word, WordType type)
        {
            this.Word = word;
            this.Type = type;
            ExFlag = 0;
        }
    }
}
