/*
 * Unit tests, run by xUnit, that pin down helper types: a dictionary reached by two keys, values
 * ordered field by field, a word splitter and its result list, the Security hashing and hex
 * routines, and fixed lookup tables and constants. Each test builds its own inputs and shares no
 * state with the others, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ease.Helpers;
using welneZa.Base;
using Xunit;

namespace Tests
{
    public class CollectionAndBaseTests
    {
        [Fact]
        public void BiDictionaryKeepsBothKeysInStep()
        {
            var dict = new BiDictionary<int, string, string>(4);
            dict.Add(1, "one", "I");
            dict.Add(2, "two", "II");
            // This Add reuses first key 1 with a new second key; the test expects the value under
            // key 1 to become "i", Count to stay at 2, and "one" still to be reported as a second
            // key.
            dict.Add(1, "uno", "i");
            string val;
            Assert.True(dict.TryGetValueByKey1(1, out val));
            Assert.Equal("i", val);
            Assert.True(dict.TryGetValueByKey2("uno", out val));
            Assert.True(dict.ContainsKey2("one"));
            Assert.Equal(2, dict.Count);
            // Remove takes both keys; afterwards neither 2 nor "two" finds anything and only the
            // value "i" is left.
            Assert.True(dict.Remove(2, "two"));
            Assert.False(dict.ContainsKey1(2));
            Assert.False(dict.TryGetValueByKey2("two", out val));
            Assert.Equal(new[] { "i" }, dict.Values);
            dict.Clear();
            Assert.Empty(dict.Keys1);
            Assert.Empty(dict.Keys2);
        }

        [Fact]
        public void ComparableFieldsSortByEachFieldInTurn()
        {
            var pairs = new List<Comparable2Fields<string, int, string>> {
                new Comparable2Fields<string, int, string> { Field1 = 2, Field2 = "a", Context = "c" },
                new Comparable2Fields<string, int, string> { Field1 = 1, Field2 = "b", Context = "b" },
                new Comparable2Fields<string, int, string> { Field1 = 1, Field2 = "a", Context = "a" },
            };
            // Sort orders by Field1, then Field2: (1,"a") gives a, (1,"b") gives b and (2,"a")
            // gives c, so the contexts read abc.
            pairs.Sort();
            Assert.Equal("abc", string.Concat(pairs.Select(p => p.Context)));
            // Null and an object of another type both compare as smaller, giving 1.
            Assert.Equal(1, pairs[0].CompareTo(null));
            Assert.Equal(1, pairs[0].CompareTo((object)"other"));

            var triples = new[] {
                new Comparable3Fields<int, int, int, int> { Field1 = 1, Field2 = 1, Field3 = 2, Context = 2 },
                new Comparable3Fields<int, int, int, int> { Field1 = 1, Field2 = 1, Field3 = 1, Context = 1 },
                new Comparable3Fields<int, int, int, int> { Field1 = 0, Field2 = 9, Field3 = 9, Context = 0 },
            };
            // Field1 decides first, so (0,9,9) sorts ahead despite its larger later fields; the
            // two triples with equal Field1 and Field2 are then ordered by Field3.
            Array.Sort(triples);
            Assert.Equal(new[] { 0, 1, 2 }, triples.Select(t => t.Context));
        }

        [Fact]
        public void WordSegmentListHoldsParsedWords()
        {
            var splitter = new WordSplitter();
            splitter.AddSegments(new[] { new WordSplitter.WordSegmentWithScore("中国", WordType.ns, 1) });
            splitter.Sort();
            // Parse splits at the dictionary word; "abc", which is not in the dictionary, comes
            // back as one word of type EN.
            WordSegmentList list = splitter.Parse("中国abc");
            Assert.Equal(2, list.Count);
            Assert.Equal("abc", list[1].Word);
            Assert.Equal(WordType.EN, list[1].Type);
            Assert.Equal(new[] { "中国", "abc" }, list.Select(w => w.Word));
            var copy = new WordSegment[1];
            // CopyTo(index, array, arrayIndex, count) copies references: one item from index 1
            // lands in copy[0], while asking for two from index 1 runs past the list's end and
            // throws.
            list.CopyTo(1, copy, 0, 1);
            Assert.Same(list[1], copy[0]);
            Assert.Throws<ArgumentException>(() => list.CopyTo(1, copy, 0, 2));
            // ToString joins word/type pairs with spaces.
            Assert.Equal("中国/ns abc/EN", list.ToString());
        }

        [Fact]
        public void MakesCodesAndHashes()
        {
            string vc = Security.GenerateVC();
            // Without arguments GenerateVC gives four characters from digits and capital letters;
            // with a length and a character set it draws only from that set.
            Assert.Matches("^[0-9A-Z]{4}$", vc);
            Assert.Matches("^[xy]{6}$", Security.GenerateVC(6, "xy"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Security.ComputeMD5("abc"));
            var md5 = System.Security.Cryptography.MD5.Create();
            byte[] twice = md5.ComputeHash(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("abc")));
            // The third argument is the number of rounds, so 2 hashes the first digest again;
            // false asks Hex2Str for lower-case digits.
            Assert.Equal(Security.Hex2Str(twice, false), Security.ComputeMD5("abc", md5, 2));
            // Empty text gives an empty string, not the digest of no bytes.
            Assert.Equal("", Security.ComputeMD5(""));
            // HashPass lowers the uid ("Alice" to "alice") before appending the password;
            // HashHpassAndVc lowers both parts, so "ABCD" and "Xy12" become "abcdxy12".
            Assert.Equal(Security.ComputeMD5("alicesecret"), Security.HashPass("Alice", "secret"));
            Assert.Equal(Security.ComputeMD5("abcdxy12"), Security.HashHpassAndVc("ABCD", "Xy12"));
            Assert.Throws<ArgumentNullException>(() => Security.HashPass(null, "p"));
            Assert.Throws<ArgumentNullException>(() => Security.HashHpassAndVc("h", null));
            var bytes = new byte[] { 0x00, 0x9F, 0xE0, 0x10 };
            Assert.Equal("009FE010", Security.Hex2Str(bytes));
            // With the two extra numbers the output is lower case, with a space after the second
            // byte and a dash after the third.
            Assert.Equal("009f e0-10", Security.Hex2Str(bytes, false, 2, 3));
            // Str2Hex accepts either case and skips spaces, dashes and line breaks between pairs.
            Assert.Equal(bytes, Security.Str2Hex("00 9f-E0\r\n10"));
            // a bad first character of a pair is skipped, a bad second one ends the parse
            Assert.Equal(new byte[] { 0x0A, 0x1B }, Security.Str2Hex("0A:1B"));
            Assert.Empty(Security.Str2Hex("1G"));
        }

        [Fact]
        public void LooksUpTablesByDataValues()
        {
            Assert.Equal("月", Dict.BillingMethod[DataValue.BillingMethod.Month]);
            Assert.Equal("无限制", Dict.AccountMethod[DataValue.AccountMethod.Unlimited]);
            Assert.Equal("兑换", Dict.ScoreReason[DataValue.ScoreReason.Exchange]);
            Assert.Equal("论坛", Dict.LivenessReason[DataValue.LivenessReason.BBS]);
            Assert.Equal(7, Dict.Action.Count);
            Assert.Equal("优惠活动", Dict.Action[DataValue.Action.Promotion]);
            Assert.Equal("已完成", Dict.OrderStatus[DataValue.OrderStatus.Completed]);
            Assert.Equal("财付通即时到帐", Dict.OrderPayMethod[DataValue.OrderPayMethod.TenpayPrompt]);
            // Not every DataValue member has an entry: ScoreReason holds none for Activity.
            Assert.False(Dict.ScoreReason.ContainsKey(DataValue.ScoreReason.Activity));
            // LevelLiveness is indexed by level from 0 to 100, so it holds 101 values; level 0
            // needs 0 and level 1 needs 10.
            Assert.Equal(101, Dict.LevelLiveness.Length);
            Assert.Equal(0, Dict.LevelLiveness[0]);
            Assert.Equal(10, Dict.LevelLiveness[1]);
            Assert.Equal(100000000 + 2000000 + 30000 + 400, Dict.LevelLiveness[100]);
            Assert.Equal(104005, ErrorCode.Bind_OverLimit);
            Assert.Equal("X-Token", ConstTable.XTokenHeader);
            Assert.Equal(8, ConstTable.XIV.Length);
        }
    }
}
