/*
 * Segments text into words using a dictionary of scored entries, where lower scores are better.
 * Load or AddSegments fill the dictionary; Sort then orders it, keeps one entry per word and
 * indexes it by first character, and only after that is State Ready for Parse. Parse cuts text
 * into chunks at separator characters. For each chunk, InnerParseStep2 builds candidate pieces
 * from dictionary lookups and fallbacks and keeps the path with the least total score. Instance
 * provides one shared splitter loaded from configured files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ease.Helpers
{
    /// <summary>
    /// Process Chinese Sentence To Words
    /// </summary>
    public class WordSplitter
    {
        #region Constant

        /// <summary>
        /// Scores are costs summed along a segmentation. An unknown Chinese character costs 20, and
        /// a one-field dictionary line gets 20 - 5 = 15, so a listed single character beats an
        /// unlisted one.
        /// </summary>
        private const float ScoreOfMissedChineseChar = 20;
        /// <summary>
        /// Cost of a whole non-Chinese run taken as one piece, which is added whether or not the
        /// dictionary knows the run.
        /// </summary>
        private const float ScoreOfNonChineseWord = 20;
        /// <summary>
        /// Pairs by position with HighBrackets: '(' with ')', '《' with '》', and so on.
        /// </summary>
        public const string LowBrackets = "([{<（【｛《";
        public const string HighBrackets = ")]}>）】｝》";

        #endregion Constant

        #region Static Member

        private static WordSplitter _inst;
        private static readonly object _instLock = new object();

        /// <summary>
        /// Built on first access from the ';'-separated files named in WordSplitCfgFiles, skipping
        /// empty entries, and sorted once after every file has loaded. It is kept only once built
        /// whole, so a load that throws is tried again on the next access.
        /// </summary>
        public static WordSplitter Instance
        {
            get
            {
                lock (_instLock)
                {
                    if (_inst == null)
                    {
                        WordSplitter inst = new WordSplitter();
                        string[] files = EasyEnvironment
                            .GetVariable("WordSplitCfgFiles", "")
                            .Split(new char[] { ';' });

                        foreach (string path in files)
                        {
                            if (!string.IsNullOrEmpty(path))
                            {
                                string fullpath = FilePathHelper.CombineWithOutputDir(path);
                                // Flag is still None at this point, so InnerAddSegment collects no
                                // symbols and Parse on this instance never marks characters as
                                // SYM.
                                inst.Load(fullpath);
                            }
                        }

                        inst.Sort();
                        _inst = inst;
                    }
                }

                return _inst;
            }
        }

        #endregion Static Member

        #region Public Properties

        /// <summary>
        /// Read only by InnerAddSegment, so AllowSymbol must be set before Load or AddSegments to
        /// affect the words they add.
        /// </summary>
        private SplitterFlag _flag;

        public SplitterFlag Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }

        /// <summary>
        /// Empty at first, DictLoaded after Load or AddSegments, and Ready only when Sort finds at
        /// least one entry. Parse refuses anything but Ready, and a later Load or AddSegments drops
        /// the state below Ready until Sort runs again.
        /// </summary>
        private SplitterState _state;

        public SplitterState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        private List<WordSegmentWithScore> _lstObverse;
        /// <summary>
        /// Ascending by first character; each range gives the inclusive index span of the entries
        /// that start with that character, which ObverseBinarySearch uses for its first lookup.
        /// </summary>
        private List<CharRange> _lstObverseCharRange;
        private int MaxChineseSegmentLength;

        System.StringComparison _comparisonType;

        public WordSplitter()
        {
            _comparisonType = StringComparison.Ordinal;
            Reset();
        }

        /// <summary>
        /// Clears the entries, the maximum length and the symbols, and returns to Empty. Flag and
        /// the old ranges stay, but Parse cannot use them until Sort runs again.
        /// </summary>
        public void Reset()
        {
            _lstObverse = new List<WordSegmentWithScore>();
            MaxChineseSegmentLength = 0;
            State = SplitterState.Empty;
            _allowedSymbols = new List<char>();
        }

        /// <summary>
        /// Sorting by word and then by ascending score puts duplicates together with the cheapest
        /// first. The backward walk removes each entry equal to the one before it, so only the
        /// lowest score stays: ab/9 and ab/3 leave ab/3.
        /// </summary>
        public void Sort()
        {
            _lstObverse.Sort(ObverseComparison);
            for (int i = _lstObverse.Count - 1; i > 0; i--)
            {
                if (_lstObverse[i].Word.Equals(_lstObverse[i - 1].Word, _comparisonType))
                {
                    _lstObverse.RemoveAt(i);
                }
            }
            _lstObverse.TrimExcess();

            // Each change of first character closes a range, and the last range is closed after
            // the loop: sorted a, ab, b give a:[0,1] and b:[2,2]. Every word must be non-empty,
            // since Word[0] is read.
            _lstObverseCharRange = new List<CharRange>(_lstObverse.Count >> 3);
            if (_lstObverse.Count > 0)
            {
                char ch = _lstObverse[0].Word[0];
                int beg = 0;
                for (int i = 1; i < _lstObverse.Count; i++)
                {
                    char ch2 = _lstObverse[i].Word[0];
                    if (ch2 != ch)
                    {
                        CharRange range = new CharRange(ch, beg, i - 1);
                        _lstObverseCharRange.Add(range);
                        ch = ch2;
                        beg = i;
                    }
                }
                _lstObverseCharRange.Add(new CharRange(ch, beg, _lstObverse.Count - 1));
                _lstObverseCharRange.TrimExcess();

                // Parse finds symbols with BinarySearch, which needs this order. An empty
                // dictionary leaves State unchanged.
                _allowedSymbols.Sort();

                State = SplitterState.Ready;
            }
        }

        public void Load(string filepath)
        {
            // The encoding is taken from a byte order mark when one is present.
            using (StreamReader sr = new StreamReader(filepath, true))
            {
                char[] split = ",".ToCharArray();
                while (!sr.EndOfStream)
                {
                    WordSegmentWithScore cs = null;
                    // Each line splits into at most four fields. A lone non-empty field is a bare
                    // word of type x costing 15. Three or more fields give the word, an
                    // invariant-culture score and a case-insensitive type name, and anything after
                    // a third comma is ignored: "abc,8.5,EN,note" gives abc, 8.5, EN. Two fields
                    // or an empty word skip the line, and a bad score or type name throws.
                    string[] fields = sr.ReadLine().Split(split, 4);
                    if (fields.Length == 1 && fields[0].Length > 0)
                    {
                        cs = new WordSegmentWithScore(fields[0], WordType.x, ScoreOfMissedChineseChar - 5);
                    }
                    else if (fields.Length >= 3 && fields[0].Length > 0)
                    {
                        float score = float.Parse(fields[1], CultureInfo.InvariantCulture);
                        WordType type = (WordType)Enum.Parse(typeof(WordType), fields[2], true);
                        cs = new WordSegmentWithScore(fields[0], type, score);
                    }
                    else
                    {
                        continue;
                    }

                    InnerAddSegment(cs);
                }

                // Counts entries from earlier loads too, and never sets Ready, so Sort must
                // follow.
                this.State = (_lstObverse.Count > 0) ? SplitterState.DictLoaded : SplitterState.Empty;
            }
        }

        public void Save(string filepath)
        {
            using (StreamWriter sw = new StreamWriter(filepath, false, Encoding.UTF8))
            {
                foreach (WordSegmentWithScore wsws in _lstObverse)
                {
                    // Writes the format Load reads back. The score is formatted with the invariant
                    // culture, and Load parses it the same way.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", wsws.Word, wsws.Score, wsws.Type));
                }
            }
        }

        /// <summary>
        /// A null sequence changes nothing. Any other sequence, even an empty one, sets DictLoaded
        /// and needs Sort before Parse.
        /// </summary>
        public void AddSegments(IEnumerable<WordSegmentWithScore> cses)
        {
            if (cses != null)
            {
                foreach (WordSegmentWithScore cs in cses)
                {
                    InnerAddSegment(cs);
                }

                this.State = SplitterState.DictLoaded;
            }
        }

        /// <summary>
        /// Characters of dictionary words that are not Chinese, English letters or digits, gathered
        /// only under AllowSymbol; Parse types them as SYM rather than as separators.
        /// </summary>
        private List<char> _allowedSymbols;

        private void InnerAddSegment(WordSegmentWithScore cs)
        {
            _lstObverse.Add(cs);
            int len = cs.Word.Length;
            if (len > MaxChineseSegmentLength)
            {
                MaxChineseSegmentLength = len;
            }

            // Each distinct symbol is kept once: adding C++ records '+', since C is an English
            // letter.
            if ((Flag & SplitterFlag.AllowSymbol) != 0)
            {
                char ch;
                for (int i = 0; i < cs.Word.Length; i++)
                {
                    ch = cs.Word[i];
                    if (!IsChinese(ch) && !IsEnglish(ch) && !IsDigital(ch) && !_allowedSymbols.Contains(ch))
                    {
                        _allowedSymbols.Add(ch);
                    }
                }
            }
        }

        #endregion Public Properties

        #region Word Segment

        public class WordSegmentWithScore : WordSegment
        {
            public readonly float Score;

            public WordSegmentWithScore(string word, WordType type, float score)
                : base(word, type)
            {
                this.Score = score;
            }
        }

        #endregion Word Segment

        // Char Type Check

        #region Char Type Check

        private int ObverseComparison(WordSegmentWithScore x, WordSegmentWithScore y)
        {
            // Equal words fall back to ascending score, so the duplicate removal in Sort keeps the
            // cheapest entry.
            int cmp = string.Compare(x.Word, y.Word, _comparisonType);
            if (cmp == 0)
                cmp = x.Score.CompareTo(y.Score);
            return cmp;
        }

        private int ReverseComparison(WordSegmentWithScore x, WordSegmentWithScore y)
        {
            int cmp = ReverseComparer.Compare(x.Word, y.Word, _comparisonType);
            if (cmp == 0)
                cmp = x.Score.CompareTo(y.Score);
            return cmp;
        }

        public static bool IsChinese(char c)
        {
            // Inclusive at both ends: U+9FA5 counts, U+9FA6 does not.
            int chr = c;
            if (chr >= 0x4e00 && chr <= 0x9fa5)
                return true;
            return false;
        }

        public static bool IsDigital(char c)
        {
            int chr = c;
            if (chr >= 0x30 && chr <= 0x39)
                return true;
            if (chr >= 0xff10 && chr <= 0xff19)
                return true;

            return false;
        }

        public static bool IsEnglish(char c)
        {
            int chr = c;

            if (chr >= 'a' && chr <= 'z')
                return true;

            if (chr >= 'A' && chr <= 'Z')
                return true;

            if (chr >= 0xff41 && chr <= 0xff5a)
                return true;

            if (chr >= 0xff21 && chr <= 0xff3a)
                return true;

            return false;
        }

        public static bool IsWhiteSpace(char c)
        {
            return char.IsWhiteSpace(c);
        }

        public static bool IsSymbol(char c)
        {
            return char.IsSymbol(c);
        }

        public static bool IsBracket(char c)
        {
            return IsLowBracket(c) || IsHighBracket(c);
        }

        public static bool IsLowBracket(char c)
        {
            return LowBrackets.IndexOf(c) >= 0;
        }

        public static bool IsHighBracket(char c)
        {
            return HighBrackets.IndexOf(c) >= 0;
        }

        public static bool IsBracketPair(char cLow, char cHigh)
        {
            // cHigh must sit at cLow's position in HighBrackets: ('[', ']') is true, ('[', ')') is
            // false, and a closing bracket passed as cLow gives false.
            int index = LowBrackets.IndexOf(cLow);
            if (index < 0)
                return false;

            return (cHigh == HighBrackets[index]);
        }

        public static bool IsBracketClosed(string text)
        {
            // Only the end characters are checked: "(a)" and "(a)(b)" are true, "(a]" is false,
            // and strings shorter than two characters are false.
            if (text.Length < 2)
                return false;

            return IsBracketPair(text[0], text[text.Length - 1]);
        }

        #endregion Char Type Check

        /// <summary>
        /// Splits into runs of Chinese characters, English letters and digits, dropping runs of
        /// anything else, without using the dictionary. i reaching input.Length acts as EOF and
        /// flushes the last run. "ab12 中文!" gives "ab", "12", "中文", and an empty input gives an
        /// empty list.
        /// </summary>
        public static List<string> SimpleSplit(string input)
        {
            List<string> words = new List<string>();
            WordType type = WordType.NIL;
            int index = 0;

            for (int i = 0; i <= input.Length; i++)
            {
                WordType newType;
                if (i >= input.Length)
                {
                    newType = WordType.EOF;
                }
                else
                {
                    char c = input[i];

                    if (IsChinese(c))
                        newType = WordType.CN;
                    else if (IsEnglish(c))
                        newType = WordType.EN;
                    else if (IsDigital(c))
                        newType = WordType.NUM;
                    else
                        newType = WordType.SEP;
                }

                if (type == WordType.NIL)
                {
                    type = newType;
                }
                else if (type != newType)
                {
                    if (type != WordType.SEP)
                    {
                        words.Add(input.Substring(index, i - index));
                    }

                    type = newType;
                    index = i;
                }
            }

            return words;
        }

        /// <summary>
        /// A lattice piece covering Offset up to but not including NextOffset. TotalScore starts as
        /// the piece's own score. Once PreviousIndex names the best preceding piece in the list,
        /// TotalScore holds the least cost of a path from the chunk start through this piece; -1
        /// means no predecessor.
        /// </summary>
        private class CswsPiece
        {
            public readonly int Offset;
            public readonly int NextOffset;
            public float TotalScore;
            public int PreviousIndex;
            public readonly WordSplitter.WordSegmentWithScore Csws;

            public CswsPiece(int offset, int count, WordSplitter.WordSegmentWithScore csws = null)
            {
                Offset = offset;
                NextOffset = offset + count;
                this.Csws = csws;
                TotalScore = (csws == null) ? 0 : csws.Score;
                PreviousIndex = -1;
            }

            public override string ToString()
            {
                if (Csws == null)
                {
                    return string.Format("{0},{1},{2},{3}", Offset, NextOffset, TotalScore, PreviousIndex);
                }
                else
                {
                    return string.Format("{0},{1},{5}/{2},{3} {4}",
                           Offset, NextOffset, TotalScore, PreviousIndex, Csws.Word, Csws.Score);
                }
            }
        }

        private class CswsNode
        {
            public WordSegmentWithScore Csws;
            public int NextOffset;
            public CswsNode Parent;
            public float TotalScore;

            public CswsNode(int nextOffset, WordSegmentWithScore csws = null, CswsNode parent = null)
            {
                this.NextOffset = nextOffset;
                this.Csws = csws;
                this.Parent = parent;
                if (csws == null)
                {
                    TotalScore = 0;
                }
                else if (parent == null)
                {
                    TotalScore = csws.Score;
                }
                else
                {
                    TotalScore = csws.Score + parent.TotalScore;
                }
            }
        }

        /// <summary>
        /// Returns the entry whose word equals str, or null, and narrows beg..end (inclusive list
        /// indices) for the next, longer lookup at the same offset. With beg or end negative, it
        /// first finds the range of str's first character; if there is none, it returns null and
        /// leaves both at -1. Words starting with str sort right after str, so a hit in the search
        /// loop moves beg past it, and a greater entry not starting with str pulls end below it.
        /// With a, ab, abc, ad: ab and abc hit, leaving beg 3; abcx meets ad, end becomes 2, and
        /// the caller stops.
        /// </summary>
        private WordSegmentWithScore ObverseBinarySearch(
            string str, ref int beg, ref int end)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            int left, right;
            if (beg < 0 || end < 0)
            {
                char ch = str[0];

                left = 0;
                right = _lstObverseCharRange.Count - 1;
                CharRange cr = null;
                int mid, flag;
                while (left <= right)
                {
                    mid = (left + right) >> 1;
                    flag = ch.CompareTo(_lstObverseCharRange[mid].FirstChar);
                    if (flag == 0)
                    {
                        cr = _lstObverseCharRange[mid];
                        break;
                    }
                    else if (flag < 0)
                    {
                        right = mid - 1;
                    }
                    else
                    {
                        left = mid + 1;
                    }
                }
                if (cr == null)
                {
                    return null;
                }
                beg = cr.Beg;
                end = cr.End;

                // A match on the range's first entry returns without moving beg, so the next
                // lookup scans the whole range again.
                WordSegmentWithScore cs = _lstObverse[beg];
                if (string.Compare(str, cs.Word, _comparisonType) == 0)
                    return cs;
            }

            bool bFind = false;

            left = beg;
            right = end;
            int mid1 = left;
            while (left <= right)
            {
                int cmp = string.Compare(str, _lstObverse[mid1].Word, _comparisonType);
                if (cmp == 0)
                {
                    beg = mid1 + 1;
                    return _lstObverse[mid1];
                }
                else if (cmp < 0)
                {
                    // Once an entry starting with str has been seen, end is no longer lowered in
                    // this search, so that entry stays in the window for longer lookups.
                    if (!bFind)
                    {
                        bFind = _lstObverse[mid1].Word.StartsWith(str);
                        if (!bFind)
                        {
                            end = mid1 - 1;
                        }
                    }
                    right = mid1 - 1;
                }
                else
                {
                    left = mid1 + 1;
                }

                mid1 = (left + right) >> 1;
            }

            return null;
        }

        #region Interface: Parse(string text)

        /// <summary>
        /// Parse Sentence to Words
        /// </summary>
        /// <param name="text">Sentence</param>
        public WordSegmentList Parse(string text)
        {
            if (this.State != SplitterState.Ready)
            {
                throw new Exception("Splitter is not ready for use!");
            }

            WordSegmentList segs = new WordSegmentList();

            WordType type = WordType.NIL;

            int index = 0;

            // Runs since the last separator. Together they form one chunk, so a dictionary word
            // may span a type change such as Chinese to English. i reaching text.Length acts as
            // EOF and flushes the last chunk.
            List<PreSplitInfo> lstPreSplit = new List<PreSplitInfo>();

            for (int i = 0; i <= text.Length; i++)
            {
                WordType newType = WordType.NIL;
                if (i == text.Length)
                {
                    newType = WordType.EOF;
                }
                else
                {
                    char c = text[i];

                    if (IsChinese(c))
                        newType = WordType.CN;
                    else if (IsEnglish(c))
                        newType = WordType.EN;
                    else if (IsDigital(c))
                        newType = WordType.NUM;
                    else if (_allowedSymbols.BinarySearch(c) >= 0)
                        newType = WordType.SYM;
                    else
                        newType = WordType.SEP;
                }

                if (type == WordType.NIL)
                {
                    type = newType;
                }
                else
                {
                    if (type != newType)
                    {
                        // A separator or the end closes the chunk, and its runs, from the first
                        // run's start up to i, go to InnerParseStep2 together. For "ab 中国", "ab"
                        // is segmented when the space starts, the space is emitted as SEP when 中
                        // starts, and "中国" is segmented at the end. Trailing separators reach
                        // InnerParseStep2 as a SEP run.
                        if (newType == WordType.SEP || newType == WordType.EOF)
                        {
                            lstPreSplit.Add(new PreSplitInfo(type, index, i));
                            InnerParseStep2(segs, text, lstPreSplit[0].Beg, i - lstPreSplit[0].Beg, lstPreSplit);
                            lstPreSplit = new List<PreSplitInfo>();
                        }
                        else if (type == WordType.SEP)
                        {
                            WordSegment seg = new WordSegment(text.Substring(index, i - index), type);
                            segs.Add(seg);
                        }
                        else
                        {
                            lstPreSplit.Add(new PreSplitInfo(type, index, i));
                        }

                        type = newType;
                        index = i;
                    }
                }
            }

            return segs;
        }

        #endregion Interface: Parse(string text)

        /// <summary>
        /// Advances psiIndex to the run holding textOffset (Beg inclusive, End exclusive), or
        /// returns null past the last run. It never moves back, so offsets must not decrease
        /// between calls.
        /// </summary>
        private static PreSplitInfo InnerHitTest(List<PreSplitInfo> psis, int textOffset, ref int psiIndex)
        {
            while (psiIndex < psis.Count)
            {
                PreSplitInfo psi = psis[psiIndex];
                if (psi.Beg <= textOffset && psi.End > textOffset)
                {
                    return psi;
                }
                psiIndex++;
            }
            return null;
        }

        private class CharRange
        {
            public readonly char FirstChar;
            public readonly int Beg;
            public readonly int End;

            public CharRange(char c, int beg, int end)
            {
                FirstChar = c;
                Beg = beg;
                End = end;
            }
        }

        private class PreSplitInfo
        {
            public readonly WordType Type;
            public readonly int Beg;
            public readonly int End;

            public PreSplitInfo(WordType type, int beg, int end)
            {
                this.Type = type;
                this.Beg = beg;
                this.End = end;
            }
        }

        /// <summary>
        /// Segments text from index for count characters and appends the chosen words to list. The
        /// first pass adds pieces offset by offset, so lstNodes is in Offset order. The second pass
        /// relaxes path costs in that order. The end picks the cheapest path that reaches the chunk
        /// end and walks it back through PreviousIndex.
        /// </summary>
        private void InnerParseStep2(WordSegmentList list, string text, int index, int count, List<PreSplitInfo> psis)
        {
            int psiPtr = 0;

            List<CswsPiece> lstNodes = new List<CswsPiece>(count * 4);
            int totalOffset = index + count;
            for (int offsetNode = index; offsetNode < totalOffset; offsetNode++)
            {
                bool hit = false;
                // Bounded by the longest word and by the chunk end; a candidate may run past the
                // current run into the next one.
                int len = Math.Min(this.MaxChineseSegmentLength, totalOffset - offsetNode);

                int searchBeg = -1;
                int searchEnd = -1;

                PreSplitInfo psiNow = InnerHitTest(psis, offsetNode, ref psiPtr);
                // A non-Chinese run always gets a whole-run piece at its start, so paths can cross
                // the run even when the dictionary has nothing for it.
                if (psiNow.Type != WordType.CN && offsetNode == psiNow.Beg)
                {
                    int wordLen = psiNow.End - psiNow.Beg;
                    lstNodes.Add(new CswsPiece(
                        offsetNode, wordLen,
                        new WordSegmentWithScore(text.Substring(offsetNode, wordLen), psiNow.Type, ScoreOfNonChineseWord)));
                }

                for (int l = 1; l <= len; l++)
                {
                    string str = text.Substring(offsetNode, l);

                    // searchBeg and searchEnd carry over between lengths, so each longer substring
                    // searches only what is left of the range.
                    WordSegmentWithScore hitResult = ObverseBinarySearch(str, ref searchBeg, ref searchEnd);
                    if (hitResult == null)
                    {
                        // A miss stops the lengths only when the window is empty or the first
                        // character has no range; otherwise a longer word may still match.
                        if (searchEnd < searchBeg || searchEnd < 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        lstNodes.Add(new CswsPiece(offsetNode, l, hitResult));
                        hit = true;
                    }
                }

                // With no hit here, a Chinese character becomes a one-character piece of type x
                // costing 20. In other runs, the loop jumps to the run's end and skips the run's
                // remaining offsets.
                if (!hit)
                {
                    if (psiNow.Type == WordType.CN)
                    {
                        lstNodes.Add(new CswsPiece(offsetNode, 1,
                            new WordSegmentWithScore(text.Substring(offsetNode, 1), WordType.x, ScoreOfMissedChineseChar)));
                    }
                    else
                    {
                        offsetNode = psiNow.End - 1;
                    }
                }
            }

            //Step 2

            for (int i = 0; i < lstNodes.Count; i++)
            {
                // Piece i extends paths only if it starts at the chunk start or already has a
                // predecessor, and only if it ends before the chunk end. Every predecessor starts
                // earlier and so sits earlier in the Offset-ordered list, which means i's
                // TotalScore is final here.
                int nextNewOffset = lstNodes[i].NextOffset;
                if (nextNewOffset < totalOffset &&
                    (lstNodes[i].Offset <= index || lstNodes[i].PreviousIndex >= 0))
                {
                    for (int j = i + 1; j < lstNodes.Count; j++)
                    {
                        int offsetOther = lstNodes[j].Offset;
                        if (offsetOther == nextNewOffset)
                        {
                            // A piece with no predecessor still holds just its own score, so it
                            // counts as float.MaxValue and takes the first path offered. After
                            // that, only a strictly lower total replaces it.
                            float hypoTotalScore = lstNodes[j].Csws.Score + lstNodes[i].TotalScore;
                            float fStored = (lstNodes[j].PreviousIndex < 0) ? float.MaxValue : lstNodes[j].TotalScore;
                            if (hypoTotalScore < fStored)
                            {
                                lstNodes[j].TotalScore = hypoTotalScore;
                                lstNodes[j].PreviousIndex = i;
                            }
                        }
                        else if (offsetOther > nextNewOffset)
                        {
                            break;
                        }
                    }
                }
            }

            // Takes the reachable piece ending at the chunk end with the least total, or the
            // earliest one on ties. For Chinese c1c2c3 with c1c2 = 5, c3 = 4 and c1c2c3 = 12, the
            // path c1c2 + c3 totals 9 and beats 12.
            int indxLast = -1;
            float fLastTotalScore = float.MaxValue;
            for (int pn = 0; pn < lstNodes.Count; pn++)
            {
                CswsPiece cn = lstNodes[pn];
                if (cn.NextOffset >= totalOffset && (cn.Offset <= index || cn.PreviousIndex >= 0))
                {
                    if (cn.TotalScore < fLastTotalScore)
                    {
                        fLastTotalScore = lstNodes[pn].TotalScore;
                        indxLast = pn;
                    }
                }
            }

            // If no reachable piece ends at the chunk end, indxLast stays -1 and the chunk adds
            // nothing; otherwise the chain is walked back and added in text order.
            List<int> lstMinIndex = new List<int>();
            int nowIndex = indxLast;
            while (nowIndex >= 0)
            {
                lstMinIndex.Add(nowIndex);
                nowIndex = lstNodes[nowIndex].PreviousIndex;
            }

            for (int i = lstMinIndex.Count - 1; i >= 0; i--)
            {
                list.Add(lstNodes[lstMinIndex[i]].Csws);
            }
        }

        #region SplitterFlag & SplitterState & CheckCharDelegate

        public enum SplitterFlag
        {
            None = 0,
            AllowSymbol = 1,
        }

        public enum SplitterState
        {
            Empty = 0, DictLoaded = 1, Ready = 2
        }

        public delegate bool CheckCharDelegate(char ch);

        #endregion SplitterFlag & SplitterState & CheckCharDelegate
    }
}
