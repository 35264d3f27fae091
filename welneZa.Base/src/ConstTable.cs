/*
 * Holds the fixed values the program shares: header and content-type strings, an 8-byte array,
 * integer and char codes grouped by domain in DataValue, and error codes. Dict turns several
 * DataValue code groups into Chinese display labels and fills a table of cubic-growth thresholds,
 * all once, in its static constructor. The codes are const, so their values are copied into
 * calling code at compile time, while the Dict tables are built before the first access to any
 * Dict member. The same number appears in several groups, so a code has meaning only together with
 * the group it came from.
 */
using System;

namespace welneZa.Base
{
    #region Common Constants

    /// <summary>
    /// Constants.
    /// </summary>
    public class ConstTable
    {
        /// <summary>
        /// The token announcer in http header.
        /// </summary>
        public const string XTokenHeader = "X-Token";

        /// <summary>
        /// Each full content type below begins with its own Prefix constant, so a prefix test tells
        /// the ix/ family apart from the ir/ family.
        /// </summary>
        public const string XContentType_Prefix = "ix/";
        public const string XContentType_Text = "ix/text";
        public const string XContentType_UrlEncoded = "ix/form";
        public const string XContentType_Binary = "ix/stream";

        public const string RawContentType_Prefix = "ir/";
        public const string RawContentType_Text = "ir/text";
        public const string RawContentType_Binary = "ir/stream";

        #region Supported Crypto Versions

        /// <summary>
        /// One array instance backs this field and is shared by every reader of it.
        /// </summary>
        public static readonly byte[] XIV = new byte[]
                    { 0xE0, 0x10, 0x9F, 0x04, 0x22, 0xB0, 0x42, 0x1E };

        #endregion

        public const string Debug_Version = "_debug_ver_";
    }

    #endregion

    /// <summary>
    /// Dictionary.
    /// </summary>
    public static class Dict
    {
        /// <summary>
        /// Each table maps a DataValue code to its display label, and only the static constructor
        /// below assigns these properties.
        /// </summary>
        public static System.Collections.Generic.IDictionary<int, string> BillingMethod { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> AccountMethod { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> ScoreReason { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> LivenessReason { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> Action { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> OrderStatus { get; private set; }
        public static System.Collections.Generic.IDictionary<int, string> OrderPayMethod { get; private set; }

        /// <summary>
        /// Holds 101 values, indexed 0 to 100, filled by the formula in the static constructor.
        /// </summary>
        public static int[] LevelLiveness { get; private set; }

        /// <summary>
        /// Runs once, before the first use of any Dict member. Dictionary.Add throws on a duplicate
        /// key, which would surface as a TypeInitializationException and leave Dict unusable, so
        /// the codes added to any one table must be distinct.
        /// </summary>
        static Dict()
        {
            LevelLiveness = new int[101];
            // The inclusive bound visits exactly the 101 slots allocated above.
            for (int i = 0; i <= 100; ++i)
            {
                // For i=1 this gives 1+2+3+4=10, for i=2 it gives 16+16+12+8=52, and for i=100 it
                // gives 102,030,400, still within int range. Every term grows with i, so the array
                // rises strictly from LevelLiveness[0]=0 and can be binary-searched.
                LevelLiveness[i] = i * i * i * i + 2 * i * i * i + 3 * i * i + 4 * i;
            }

            // The constructor argument only presizes the table and does not cap how many labels
            // can be added.
            BillingMethod = new System.Collections.Generic.Dictionary<int, string>(4);
            BillingMethod.Add(DataValue.BillingMethod.Day, "天");
            BillingMethod.Add(DataValue.BillingMethod.Week, "周");
            BillingMethod.Add(DataValue.BillingMethod.Month, "月");
            BillingMethod.Add(DataValue.BillingMethod.Year, "年");

            AccountMethod = new System.Collections.Generic.Dictionary<int, string>(5);
            AccountMethod.Add(DataValue.AccountMethod.A1, "单帐号");
            AccountMethod.Add(DataValue.AccountMethod.A5, "5帐号");
            AccountMethod.Add(DataValue.AccountMethod.A10, "10帐号");
            AccountMethod.Add(DataValue.AccountMethod.A30, "30帐号");
            AccountMethod.Add(DataValue.AccountMethod.Unlimited, "无限制");

            // ScoreReason.Activity gets no label here, so reading it through the indexer throws
            // KeyNotFoundException.
            ScoreReason = new System.Collections.Generic.Dictionary<int, string>(3);
            ScoreReason.Add(DataValue.ScoreReason.Recharge, "充值");
            ScoreReason.Add(DataValue.ScoreReason.Referee, "被推荐者充值");
            ScoreReason.Add(DataValue.ScoreReason.Exchange, "兑换");

            LivenessReason = new System.Collections.Generic.Dictionary<int, string>(4);
            LivenessReason.Add(DataValue.LivenessReason.Recharge, "充值");
            LivenessReason.Add(DataValue.LivenessReason.Referee, "推荐好友");
            LivenessReason.Add(DataValue.LivenessReason.Play, "玩游戏");
            LivenessReason.Add(DataValue.LivenessReason.BBS, "论坛");

            // All seven Action codes receive a label.
            Action = new System.Collections.Generic.Dictionary<int, string>(6);
            Action.Add(DataValue.Action.Recharge, "充值");
            Action.Add(DataValue.Action.Withdraw, "取款");
            Action.Add(DataValue.Action.Purchase, "订购");
            Action.Add(DataValue.Action.Reimburse, "退款");
            Action.Add(DataValue.Action.ModifySub, "修改订购");
            Action.Add(DataValue.Action.Exchange, "兑换");
            Action.Add(DataValue.Action.Promotion, "优惠活动");

            OrderStatus = new System.Collections.Generic.Dictionary<int, string>(6);
            OrderStatus.Add(DataValue.OrderStatus.Initialized, "已创建");
            OrderStatus.Add(DataValue.OrderStatus.ToPay, "待付款");
            OrderStatus.Add(DataValue.OrderStatus.ToShip, "待发货");
            OrderStatus.Add(DataValue.OrderStatus.Shipped, "已发货");
            OrderStatus.Add(DataValue.OrderStatus.Completed, "已完成");
            OrderStatus.Add(DataValue.OrderStatus.Aborted, "已取消");

            // Covers all seven OrderPayMethod codes, including the card method outside the 1xx and
            // 2xx groups.
            OrderPayMethod = new System.Collections.Generic.Dictionary<int, string>(7);
            OrderPayMethod.Add(DataValue.OrderPayMethod.Alipay, "支付宝");
            OrderPayMethod.Add(DataValue.OrderPayMethod.AlipayGuarantee, "支付宝担保");
            OrderPayMethod.Add(DataValue.OrderPayMethod.AlipayPrompt, "支付宝即时到帐");
            OrderPayMethod.Add(DataValue.OrderPayMethod.RechargeCard, "充值卡");
            OrderPayMethod.Add(DataValue.OrderPayMethod.Tenpay, "财付通");
            OrderPayMethod.Add(DataValue.OrderPayMethod.TenpayGuarantee, "财付通担保");
            OrderPayMethod.Add(DataValue.OrderPayMethod.TenpayPrompt, "财付通即时到帐");
        }
    }

    /// <summary>
    /// Value demination for data binding usage.
    /// </summary>
    public static class DataValue
    {
        #region Side APIs

        /// <summary>
        /// A bit value, meant to be combined with other flags by OR and tested by AND.
        /// </summary>
        public static class CheckVersionFlags
        {
            public const int IgnoreCloudConfig = 0x01;
        }

        /// <summary>
        /// The gap between 1 and 100 separates the two low categories from ClientInfo.
        /// </summary>
        public static class ClientReportCategory
        {
            public const int SaveFile = 0;
            public const int Exception = 1;
            public const int ClientInfo = 100;
        }

        #endregion

        /// <summary>
        /// The two bits do not overlap, so one int can carry both flags at once.
        /// </summary>
        public static class UserFlag
        {
            public const int Disabled = 0x0001;
            public const int Referral = 0x0100;
        }

        public static class UserType
        {
            public const int General = 101;
            public const int Vip = 102;
            public const int Vendor = 111;
            public const int Tester = 201;
        }

        /// <summary>
        /// Gender and Married both use 'U' for Unknown, so a single char column can default to the
        /// same value for either field.
        /// </summary>
        public static class Gender
        {
            public const char Unknown = 'U';
            public const char Male = 'M';
            public const char Female = 'F';
        }

        public static class Married
        {
            public const char Unknown = 'U';
            public const char Yes = 'Y';
            public const char No = 'N';
        }

        /// <summary>
        /// The hundreds digit groups the provider (1xx and 2xx), and the last digit picks the
        /// plain, prompt or guarantee variant.
        /// </summary>
        public static class OrderPayMethod
        {
            public const int RechargeCard = 11;
            public const int Alipay = 100;
            public const int AlipayPrompt = 101;
            public const int AlipayGuarantee = 102;
            public const int Tenpay = 200;
            public const int TenpayPrompt = 201;
            public const int TenpayGuarantee = 202;
        }

        /// <summary>
        /// Values grow from creation through payment to shipping. Both end states, Aborted and
        /// Completed, sit above 90, so a numeric comparison puts them after every active status.
        /// </summary>
        public static class OrderStatus
        {
            public const int Initialized = 0;
            public const int ToPay = 11;
            public const int ToShip = 21;
            public const int Shipped = 31;
            public const int Aborted = 91;
            public const int Completed = 99;
        }


        /// <summary>
        /// Expired (9) sits apart from the progression 0, 1, 2.
        /// </summary>
        public static class RechargeStatus
        {
            public const int Initial = 0;
            public const int Buyed = 1;
            public const int Used = 2;
            public const int Expired = 9;
        }

        /// <summary>
        /// Normal is zero, so it cannot be tested with a bitwise AND; it has to be checked by
        /// equality with the whole value.
        /// </summary>
        public static class SubDetailsFlag
        {
            public const int Normal = 0x00;
            public const int Reimbursed = 0x01;
        }

        /// <summary>
        /// Consecutive codes from 1 to 4, ordered from the shortest period to the longest.
        /// </summary>
        public static class BillingMethod
        {
            public const int Day = 1;
            public const int Week = 2;
            public const int Month = 3;
            public const int Year = 4;
        }

        /// <summary>
        /// For A1 through A30 the value matches the number in the name. Unlimited uses 999 instead
        /// of a count.
        /// </summary>
        public static class AccountMethod
        {
            public const int A1 = 1;
            public const int A5 = 5;
            public const int A10 = 10;
            public const int A30 = 30;
            public const int Unlimited = 999;
        }

        /// <summary>
        /// The tens digit groups the actions: 10x for recharge and withdraw, 11x for purchases and
        /// their changes, then 121 and 131.
        /// </summary>
        public static class Action
        {
            public const int Recharge = 101;
            public const int Withdraw = 102;
            public const int Purchase = 111;
            public const int Reimburse = 112;
            public const int ModifySub = 113;
            public const int Exchange = 121;
            public const int Promotion = 131;
        }

        /// <summary>
        /// These values overlap with LivenessReason and Action (101, 102), so the group must be
        /// known to read a code.
        /// </summary>
        public static class ScoreReason
        {
            public const int Recharge = 101;
            public const int Referee = 102;
            public const int Activity = 111;
            public const int Exchange = 201;
        }

        public static class LivenessReason
        {
            public const int Recharge = 101;
            public const int Referee = 102;
            public const int Play = 111;
            public const int BBS = 201;
        }

        public static class UserRel
        {
            public const int Referee = 256;
        }
    }

    /// <summary>
    /// Error codes.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// The general codes include 401 and 404, which match HTTP status numbers. 450 sits between
        /// those and the 99x codes.
        /// </summary>
        public const int OK = 0;
        public const int UserAborted = 101;
        public const int NotAuthorized = 401;
        public const int NotFound = 404;
        public const int UnknownError = 998;
        public const int Exception = 999;
        public const int NetworkError = 450;

        /// <summary>
        /// Domain codes have six digits: the first three name the operation group (101 recharge,
        /// 102 purchase, 103 reimburse, 104 bind), and the last three name the case.
        /// </summary>
        public const int Recharge_InvalidPin = 101001;

        public const int Purchase_OverBalance = 102001;
        public const int Purchase_InvalidBillingMethod = 102011;
        public const int Purchase_BindingAccountsOverLimit = 102012;

        public const int Reimburse_NotPurchased = 103001;
        public const int Reimburse_InvalidSubDetail = 103002;
        public const int Reimburse_OverTime = 103003;
        public const int Reimburse_AlreadyReimbursed = 103004;
        public const int Reimburse_InvalidStep = 103021;

        public const int Bind_NotPurchased = 104001;
        public const int Bind_Expired = 104002;
        public const int Bind_OverLimit = 104005;
        public const int Bind_Duplicate = 104006;
        public const int Bind_NotBind = 104011;
        public const int Bind_Failed = 104021;
        public const int Bind_RemoveFailed = 104022;

        /// <summary>
        /// The 80x groups cover login and version checks. Version_Available appears among these
        /// error codes.
        /// </summary>
        public const int Login_Failed = 801001;
        public const int Version_Available = 802001;
        public const int Version_Forbidden = 802002;
        public const int Version_Corrupted = 802003;
    }
}
