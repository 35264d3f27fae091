/*
 * Tests WordSplitter, which segments mixed Chinese and Latin text into typed words from a
 * dictionary. A splitter must be filled by Load or AddSegments and then sorted before Parse works.
 * Results are compared through the word/type string that the parse result's ToString gives. The
 * shared Instance is built from the files listed in the WordSplitCfgFiles environment variable.
 */
using System;
using System.IO;
using System.Linq;
using Ease.Helpers;
using Xunit;

namespace Tests
{
    public class WordSplitterTests
    {
        const string Sentence = "中华人民共和国 abc12 中国人很好！";
        /// <summary>
        /// Spaces and the full-width mark come out as /SEP tokens, and 12 as /NUM.
        /// </summary>
        const string Expected = "中华/nz 人民/n 共和国/n  /SEP abc/x 12/NUM  /SEP 中国人/n 很/x 好/x ！/SEP";

        [Fact]
        public void InstanceLoadsTheFilesNamedByTheVariable()
        {
            // a file that fails to load leaves no instance behind
            Environment.SetEnvironmentVariable("WordSplitCfgFiles", "data/none.txt");
            Assert.ThrowsAny<IOException>(() => WordSplitter.Instance);
            // This value begins with an empty entry before ';', which loading passes over; reading
            // Instance succeeds here even though the earlier attempt failed.
            Environment.SetEnvironmentVariable("WordSplitCfgFiles", ";data/words.txt");
            Assert.Equal(Expected, WordSplitter.Instance.Parse(Sentence).ToString());
        }

        [Fact]
        public void LoadsSavesAndParses()
        {
            var splitter = new WordSplitter();
            // Parse throws before any words are loaded.
            Assert.Throws<Exception>(() => splitter.Parse("x"));
            splitter.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/words.txt"));
            Assert.Equal(WordSplitter.SplitterState.DictLoaded, splitter.State);
            splitter.Sort();
            Assert.Equal(Expected, splitter.Parse(Sentence).ToString());

            string saved = Path.GetTempFileName();
            try
            {
                // Saving and loading again must give a splitter that parses the sentence the same
                // way.
                splitter.Save(saved);
                var reloaded = new WordSplitter();
                reloaded.Load(saved);
                reloaded.Sort();
                Assert.Equal(Expected, reloaded.Parse(Sentence).ToString());
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void TheCheapestSegmentationWins()
        {
            var splitter = new WordSplitter();
            // Per the test's name, the cheapest segmentation wins: 研究 生命 起源 is chosen over 研究生
            // followed by the rest, and of the two 生命 entries, the score-10 noun is used rather
            // than the score-30 one.
            splitter.AddSegments(new[] {
                new WordSplitter.WordSegmentWithScore("研究", WordType.v, 10),
                new WordSplitter.WordSegmentWithScore("研究生", WordType.n, 10),
                new WordSplitter.WordSegmentWithScore("生命", WordType.n, 10),
                new WordSplitter.WordSegmentWithScore("起源", WordType.n, 10),
                new WordSplitter.WordSegmentWithScore("生命", WordType.x, 30),
            });
            splitter.Sort();
            Assert.Equal("研究/v 生命/n 起源/n", splitter.Parse("研究生命起源").ToString());
            Assert.Equal("研究生/n", splitter.Parse("研究生").ToString());
            // Empty text gives an empty result.
            Assert.Equal(0, splitter.Parse("").Count);
        }

        [Fact]
        public void AllowedSymbolsStayInsideWords()
        {
            var splitter = new WordSplitter();
            // With AllowSymbol, '+' may be part of a word, so C++ matches its entry and the
            // unknown 学 comes out as /x; without the flag, C and ++ are cut apart.
            splitter.Flag = WordSplitter.SplitterFlag.AllowSymbol;
            splitter.AddSegments(new[] { new WordSplitter.WordSegmentWithScore("C++", WordType.n, 5) });
            splitter.Sort();
            Assert.Equal("学/x C++/n", splitter.Parse("学C++").ToString());

            var plain = new WordSplitter();
            plain.AddSegments(new[] { new WordSplitter.WordSegmentWithScore("C++", WordType.n, 5) });
            plain.Sort();
            Assert.Equal("C/EN ++/SEP", plain.Parse("C++").ToString());
        }

        [Fact]
        public void SimpleSplitCutsByCharacterKind()
        {
            // Runs are cut where letters, digits and Chinese characters meet, and spaces and
            // commas are dropped.
            Assert.Equal(new[] { "abc", "12", "中文", "x" }, WordSplitter.SimpleSplit("abc12 中文,x").ToArray());
            Assert.Empty(WordSplitter.SimpleSplit(""));
            // Full-width brackets pair with each other but not with the ASCII forms.
            Assert.True(WordSplitter.IsBracketPair('（', '）'));
            Assert.False(WordSplitter.IsBracketPair('(', '）'));
            Assert.True(WordSplitter.IsBracketClosed("(a)(b)"));
        }
    }
}
