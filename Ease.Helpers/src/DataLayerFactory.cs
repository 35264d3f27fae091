/*
 * Turns XML-declared SQL into ADO.NET commands. LoadDalConfiguration reads each sqlCommandTexts
 * element into a SqlCommandTexts entry in the static _beanCmds map, keyed by its bean attribute.
 * Each entry holds the declared parameters and the command texts, keyed by element name.
 * BuildCommand and CreateDataAdapter later look a bean up there, so LoadDalConfiguration must run
 * first; until then _beanCmds is null and those lookups throw NullReferenceException. All paths
 * end in InnerBuildCommand, which scans the command text for @names and adds one provider
 * parameter per distinct name, typed and valued from the matching declaration.
 * BuildCommand(XmlNode, DbConnection) parses a single command node on the spot and never touches
 * _beanCmds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Xml;

namespace Ease.Helpers
{
    /// <summary>
    /// 数据访问层工厂类。
    /// </summary>
    public sealed class DataLayerFactory
    {
        // key is bean name, value is sql command Texts.
        private static IDictionary<string, SqlCommandTexts> _beanCmds=null;

        /// <summary>
        /// Expects section to hold a sqlCommandTextsCollection child whose sqlCommandTexts elements
        /// follow the layout below. The XPath is relative to section, so passing the collection
        /// element itself finds nothing and loads no beans.
        /// </summary>
        public static void LoadDalConfiguration(XmlNode section)
        {
            // Assigned before any element is read, so each call drops the previous configuration.
            // An exception part way through leaves only the beans added before it.
            _beanCmds = new Dictionary<string, SqlCommandTexts>();

            //<sqlCommandTextsCollection>
            //  <sqlCommandTexts bean="DBO_USER">
            //    <parameters>
            //      <parameter name="@USER_ID" value="" dbType="Int32" direction="InputOutput" size="0" sourceColumn="" />
            //    </parameters>
            //    <select cmdType="Text">
            //      SELECT * FROM [DBO.USER] WHERE USER_ID=@USER_ID
            //    </select>
            //    <insert cmdType="Text">
            //      INSERT INTO [DBO.USER] (USER_ID,USER_CODE, USER_PASS,USER_NAME,USER_STATE,ADD_TIME,MODIFY_TIME,LAST_LOGIN_TIME,LAST_LOGIN_IP, D_OR_M,OPEN_TIME,NAME_CHARS,OFFICE_ID,MSN,VALID_DATE,ACCUMULATE_SCORE,ORG_NODE_ID,GATE_NO)
            //      VALUES ( @USER_ID,@USER_CODE, @USER_PASS,@USER_NAME,@USER_STATE,@ADD_TIME,@MODIFY_TIME,@LAST_LOGIN_TIME,@LAST_LOGIN_IP,@D_OR_M,@OPEN_TIME,@NAME_CHARS,@OFFICE_ID,@MSN,@VALID_DATE,@ACCUMULATE_SCORE,@ORG_NODE_ID,@GATE_NO)
            //    </insert>
            //    <update cmdType="Text">
            //      UPDATE DBO_USER SET USER_ID=@USER_ID WHERE USER_ID=@USER_ID
            //    </update>
            //    <delete cmdType="Text">
            //      DELETE FROM DBO_USER WHERE (USER_ID = @USER_ID)
            //    </delete>
            //  </sqlCommandTexts>
            //</sqlCommandTextsCollection>

            foreach (XmlNode xn in section.SelectNodes("sqlCommandTextsCollection/sqlCommandTexts"))
            {
                // A missing bean attribute reads as an empty string and is stored under that key.
                // A second element with the same bean name makes the Dictionary.Add at the end of
                // this loop throw ArgumentException.
                string beanName = XmlHelper.ReadXmlAttrValue(xn, "bean");
                SqlCommandTexts sqlCmds = new SqlCommandTexts();

                //connectionName attribute is optional.
                sqlCmds.ConnectionName = XmlHelper.ReadXmlAttrValue(xn, "connectionName");

                // Each element child is either the parameters block or a command whose element
                // name, such as select or insert, becomes its key. The key is case-sensitive, and
                // CreateDataAdapter looks only for the lowercase names select, update, insert and
                // delete.
                foreach (XmlNode node in xn.ChildNodes)
                {
                    // ignore comment and other type nodes, only process element node.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        if (node.Name == "parameters")
                        {
                            // a parameter node : <parameters><parameter .../><parameter .../></parameters>
                            foreach (XmlNode parNode in node.SelectNodes("parameter"))
                            {
                                // Parameter declarations are shared by every command of the bean;
                                // InnerBuildCommand picks only those whose names appear in a given
                                // command text. The name must therefore include the leading @
                                // exactly as the SQL writes it.
                                SqlParameterInfo pi = new SqlParameterInfo();
                                pi.ParameterName = XmlHelper.ReadXmlAttrValue(parNode, "name");
                                pi.Value = XmlHelper.ReadXmlAttrValue(parNode, "value");
                                // A missing dbType falls back to String and a missing direction to
                                // Input. Names are matched ignoring case, and an unknown name
                                // makes Enum.Parse throw.
                                pi.DbType = XmlHelper.ReadXmlAttrValueEnum<DbType>(parNode, "dbType", DbType.String, true);
                                pi.Direction = XmlHelper.ReadXmlAttrValueEnum<ParameterDirection>(parNode, "direction", ParameterDirection.Input, true);
                                // An absent or non-numeric size gives 0.
                                pi.Size = XmlHelper.ReadXmlAttrValueInt32(parNode, "size", 0);
                                pi.SourceColumn = XmlHelper.ReadXmlAttrValue(parNode, "sourceColumn");
                                // Two parameter elements with the same name in one bean throw
                                // ArgumentException here.
                                sqlCmds.ParameterDictionary.Add(pi.ParameterName, pi);
                            }
                        }
                        else
                        {
                            SqlCommandInfo cmdInfo = new SqlCommandInfo();
                            // InnerText joins all text under the element, so the SQL may span
                            // several lines; trimming removes the indentation around it.
                            cmdInfo.CmdText = node.InnerText.Trim();

                            // An element with no text after trimming, e.g. <update/>, is not
                            // stored, so the bean behaves as if that command were not configured.
                            if (!string.IsNullOrEmpty(cmdInfo.CmdText))
                            {
                                // Text is the default when cmdType is absent or empty. Any other
                                // value must name a CommandType member, matched ignoring case, or
                                // Enum.Parse throws ArgumentException.
                                cmdInfo.CmdType = CommandType.Text;
                                string typeName = XmlHelper.ReadXmlAttrValue(node, "cmdType");
                                if (!string.IsNullOrEmpty(typeName))
                                {
                                    cmdInfo.CmdType = (CommandType)Enum.Parse(typeof(CommandType), typeName, true);
                                }
                                // A repeated command element name within the same bean throws
                                // ArgumentException.
                                sqlCmds.CommandTextDictionary.Add(node.Name, cmdInfo);
                            }
                        }
                    }
                }
                _beanCmds.Add(beanName, sqlCmds);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when either the bean or the command name was not loaded.
        /// </summary>
        private static SqlCommandInfo GetCommandInfo(string beanName, string commandName)
        {
            SqlCommandTexts cmdTexts = _beanCmds[beanName];
            return cmdTexts.CommandTextDictionary[commandName];
        }


        /// <summary>
        /// 根据Bean和commandName参数创建一个IDbCommand。
        /// </summary>
        /// <param name="beanName">使用的Bean的名字。</param>
        /// <param name="commandName">需要的命令。</param>
        /// <param name="conn">命令的数据库连接。</param>
        /// <returns>一个IDbCommand。</returns>
        public static DbCommand BuildCommand(string beanName, string commandName, DbConnection conn)
        {
            // Unknown bean or command names throw KeyNotFoundException. The bean's whole parameter
            // dictionary is passed, but only the names used in this command's text end up on the
            // result.
            SqlCommandTexts cmdTexts = _beanCmds[beanName];
            SqlCommandInfo cmdInfo = cmdTexts.CommandTextDictionary[commandName];
            return InnerBuildCommand(cmdInfo, conn, cmdTexts.ParameterDictionary);
        }

        /// <summary>
        /// 根据Bean和commandName参数创建一个IDbCommand。
        /// </summary>
        /// <param name="beanName">使用的Bean的名字。</param>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="conn">命令的数据库连接。</param>
        /// <returns>一个IDbCommand。</returns>
        public static DbCommand BuildCommand(string beanName, string cmdText, CommandType cmdType, DbConnection conn)
        {
            SqlCommandTexts cmdTexts = _beanCmds[beanName];
            // cmdText is given directly rather than looked up, but its @names are still resolved
            // against this bean's declared parameters. Every name it uses must therefore be
            // declared for the bean.
            return InnerBuildCommand(cmdText, cmdType, conn, cmdTexts.ParameterDictionary);
        }

        /// <summary>
        /// cmdNode是一个命令节点；conn是一个DBConnection对象(sqlConnection, oracleConnection等)；
        /// cmdNode的格式为：
        ///     <insert cmdType="StoredProcedure">
        ///         <parameters>
        ///             <parameter .../>
        ///         </parameters>
        ///         sp_test_store 1,2,3   
        ///     </insert>
        /// </summary>
        /// <param name="cmdNode"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static DbCommand BuildCommand(XmlNode cmdNode, DbConnection conn)
        {
            // Parameters here are local to this node, not taken from _beanCmds, so the node must
            // declare every @name its text uses.
            Dictionary<string, SqlParameterInfo> paramDict = new Dictionary<string, SqlParameterInfo>();
            SqlCommandInfo cmdInfo = null;

            //<parameters>
            //    <parameter name="@USER_ID" value="" dbType="Int32" direction="InputOutput" size="0" sourceColumn="" />
            //</parameters>
            //<select cmdType="Text"> SELECT * FROM [DBO_USER] WHERE USER_ID=@USER_ID </select>
            //<insert cmdType="Text"> INSERT INTO [DBO.USER] (USER_ID) VALUES (@USER_ID) </insert>
            //<update cmdType="Text"> UPDATE DBO_USER SET USER_ID=@USER_ID WHERE USER_ID=@USER_ID </update>
            //<delete cmdType="Text"> DELETE FROM DBO_USER WHERE (USER_ID = @USER_ID) </delete>
            foreach (XmlNode node in cmdNode.ChildNodes)
            {
                // Unlike LoadDalConfiguration, every child node is examined, including text nodes.
                // This is what lets the command text sit directly inside cmdNode, as in the
                // summary example.
                if (node.Name == "parameters")
                {
                    // a parameter node : <parameters><parameter .../><parameter .../></parameters>
                    foreach (XmlNode parNode in node.SelectNodes("parameter"))
                    {
                        // The direction attribute is not read here, so these parameters keep the
                        // Input direction set by SqlParameterInfo's field initializer.
                        SqlParameterInfo pi = new SqlParameterInfo();
                        pi.ParameterName = XmlHelper.ReadXmlAttrValue(parNode, "name");
                        pi.Value = XmlHelper.ReadXmlAttrValue(parNode, "value");
                        pi.DbType = XmlHelper.ReadXmlAttrValueEnum<DbType>(parNode, "dbType", DbType.String, true);
                        pi.Size = XmlHelper.ReadXmlAttrValueInt32(parNode, "size", 0);
                        pi.SourceColumn = XmlHelper.ReadXmlAttrValue(parNode, "sourceColumn");
                        paramDict.Add(pi.ParameterName, pi);
                    }
                }
                else
                {
                    // simple command only have one command text; so process the first command text only.
                    if (cmdInfo == null)
                    {
                        string cmdText = node.InnerText.Trim();
                        // Whitespace-only children trim to empty and are skipped. The first child
                        // with real text wins, and any later command children are ignored.
                        if (!string.IsNullOrEmpty(cmdText))
                        {
                            // For an element child such as <select>, both text and cmdType come
                            // from that element. For a bare text child they come from cmdNode, so
                            // the summary example gives text sp_test_store 1,2,3 with type
                            // StoredProcedure.
                            cmdInfo = new SqlCommandInfo();
                            cmdInfo.CmdText = cmdText;
                            // A text child takes cmdType from the command node itself.
                            XmlNode typeNode = node.NodeType == XmlNodeType.Element ? node : cmdNode;
                            cmdInfo.CmdType = XmlHelper.ReadXmlAttrValueEnum<CommandType>(typeNode, "cmdType", CommandType.Text, true);
                        }
                    }
                }
            }
            // When no child had non-empty text, cmdInfo stays null and no command is built.
            return InnerBuildCommand(cmdInfo, conn, paramDict);
        }

        /// <summary>
        /// A null cmdInfo, as CreateDataAdapter passes for a missing select/update/insert/delete,
        /// gives a null command.
        /// </summary>
        private static DbCommand InnerBuildCommand(SqlCommandInfo cmdInfo, DbConnection conn, IDictionary<string, SqlParameterInfo> paramDict)
        {
            if (cmdInfo == null)
            {
                return null;
            }
            return InnerBuildCommand(cmdInfo.CmdText, cmdInfo.CmdType, conn, paramDict);
        }

        /// <summary>
        /// 根据IDbCommand 参数列表，构建一个IDbCommand对象。
        /// </summary>
        /// <param name="cmdText">命令。</param>
        /// <param name="cmdType">命令类型参数。</param>
        /// <param name="conn">数据库连接。</param>
        /// <param name="paramDict">命令需要的参数列表。</param>
        /// <returns>一个带有参数的IDbCommand 对象。</returns>
        private static DbCommand InnerBuildCommand(string cmdText, CommandType cmdType, DbConnection conn, IDictionary<string, SqlParameterInfo> paramDict)
        {
            // Empty text gives no command, matching the null return of the SqlCommandInfo
            // overload.
            if (string.IsNullOrEmpty(cmdText))
            {
                return null;
            }

            bool mySql = false;
            string sqlOrName = cmdText;
            // For a stored procedure only the first space-separated token becomes CommandText, so
            // sp_test_store 1,2,3 gives sp_test_store. The scan below still runs over the full
            // text, so arguments written as @names still create parameters.
            if (cmdType == CommandType.StoredProcedure)
            {
                // StoredProcedure command is just procedure name, don't need parameter part.
                //sp_clear_all; or sp_clear_all 1, string parameter quotation?
                int i = cmdText.IndexOf(' ');
                // With i > 0 required, text that has no space, or that starts with one, is used
                // unchanged as the name.
                if (i > 0)
                {
                    sqlOrName = cmdText.Substring(0, i);
                }

                // The MySql test is made only for stored procedures, by searching the connection's
                // runtime type name for Mysql in any case. For every other command type, parameter
                // names keep their @.
                mySql = (conn.GetType().Name.IndexOf("Mysql", StringComparison.OrdinalIgnoreCase) >= 0);
            }

            DbCommand command = conn.CreateCommand();
            command.Connection = conn;
            command.CommandText = sqlOrName;
            command.CommandType = cmdType;

            // beginIndex holds the position of the @ that opened the name being read, or -1
            // between names. A new @ restarts the name from there.
            int beginIndex = -1;

            // The loop runs one step past the end and feeds a '\0' there. This way a name that
            // ends the text, as in WHERE ID=@ID, is still closed and added.
            for (int i = 0; i <= cmdText.Length; i++)
            {
                char c = i == cmdText.Length ? '\0' : cmdText[i];

                if (c == '@')
                {
                    beginIndex = i;
                }

                else if (beginIndex > 0)
                {
                    // A name ends at the first operator, comma, closing parenthesis, equals sign,
                    // semicolon, whitespace or the end marker; any other character, including '('
                    // or '.', stays part of it. In DELETE FROM T WHERE (USER_ID = @USER_ID), the
                    // ')' closes the name @USER_ID.
                    if ("+-*/^%!,)=; \t\n\r\0".IndexOf(c) >= 0)
                    {
                        // The name keeps its leading @, the form under which the parameter
                        // dictionaries are keyed.
                        string paramName = cmdText.Substring(beginIndex, (i - beginIndex));
                        beginIndex = -1;

                        // Repeated uses of one parameter, as in "SET USER_ID=@USER_ID WHERE
                        // USER_ID=@USER_ID", add it only once, looked up by its stored name.
                        if (!command.Parameters.Contains(mySql ? "?p" + paramName.Substring(1) : paramName))
                        {
                            // Every @ in the text is scanned, even one inside a quoted literal, so
                            // each name found must be declared or this lookup throws
                            // KeyNotFoundException.
                            SqlParameterInfo pi = paramDict[paramName];

                            DbParameter param = command.CreateParameter();
                            // For MySql stored procedures, @USER_ID becomes ?pUSER_ID; the
                            // duplicate check above uses this same converted name.
                            if (mySql)
                            {
                                param.ParameterName = "?p" + paramName.Substring(1); // @temp_var -> ?ptemp_var
                            }
                            else
                            {
                                param.ParameterName = paramName; // use original parameter name.
                            }

                            // Type, size, direction and source column are copied from the
                            // declaration. Value stays unset when the declared value is empty,
                            // leaving it for the caller to set on the returned command.
                            param.DbType = pi.DbType;
                            param.Size = pi.Size;
                            param.Direction = pi.Direction;
                            param.SourceColumn = pi.SourceColumn;

                            if (!string.IsNullOrEmpty(pi.Value))
                            {
                                // Dates and decimal numbers are read with the invariant culture;
                                // bad text throws FormatException or OverflowException while
                                // building the command.
                                switch (pi.DbType)
                                {
                                    // Integer types use the Parse overloads without a culture
                                    // argument, which read with the current culture. For example,
                                    // value 42 with dbType Int32 becomes the boxed int 42.
                                    case DbType.Int64: 
                                        param.Value = Int64.Parse(pi.Value);
                                        break;
                                    case DbType.Int32:
                                        param.Value = Int32.Parse(pi.Value);
                                        break;
                                    case DbType.Int16:
                                        param.Value = Int16.Parse(pi.Value);
                                        break;
                                    case DbType.SByte:
                                        param.Value = SByte.Parse(pi.Value);
                                        break;
                                    case DbType.UInt64:
                                        param.Value = UInt64.Parse(pi.Value);
                                        break;
                                    case DbType.UInt32:
                                        param.Value = UInt32.Parse(pi.Value);
                                        break;
                                    case DbType.UInt16:
                                        param.Value = UInt16.Parse(pi.Value);
                                        break;

                                    case DbType.Date:
                                    case DbType.DateTime:
                                    case DbType.Time:
                                    case DbType.DateTime2:
                                    case DbType.DateTimeOffset:
                                        param.Value = DateTime.Parse(pi.Value, CultureInfo.InvariantCulture);
                                        break;

                                    // All five of these types receive a Double value; for example,
                                    // 12.50 becomes 12.5.
                                    case DbType.Currency:
                                    case DbType.Decimal:
                                    case DbType.Double:
                                    case DbType.Single:
                                    case DbType.VarNumeric:
                                        param.Value = Double.Parse(pi.Value, CultureInfo.InvariantCulture);
                                        break;

                                    // Every other type, including String and Boolean, keeps the
                                    // text exactly as written.
                                    default:
                                        param.Value = pi.Value;
                                        break;
                                }
                            }
                            command.Parameters.Add(param);
                        }
                    }
                }
            }
            return command;
        }

        /// <summary>
        /// Throws when the bean was not loaded. Otherwise the provider factory supplies the
        /// adapter, and each of its four commands is built from the bean's matching entry.
        /// </summary>
        public static DbDataAdapter CreateDataAdapter(string beanName, DbProviderFactory factory, DbConnection conn)
        {
            if (!_beanCmds.ContainsKey(beanName))
            {
                throw new Exception(String.Format("Did not config sql commands for {0}.", beanName));
            }

            // use select, update, insert and delete commands to create a DbDataAdapter.
            DbDataAdapter adapter = factory.CreateDataAdapter();

            // Each call builds new commands, and each command gets its own DbParameter objects,
            // even though all four draw on the same parameter declarations.
            SqlCommandTexts cmdTexts = _beanCmds[beanName];

            // A command that is not configured, or has empty text, is left null on the adapter.
            adapter.SelectCommand = InnerBuildCommand(cmdTexts.SelectCommandText, conn, cmdTexts.ParameterDictionary);
            adapter.UpdateCommand = InnerBuildCommand(cmdTexts.UpdateCommandText, conn, cmdTexts.ParameterDictionary);
            adapter.InsertCommand = InnerBuildCommand(cmdTexts.InsertCommandText, conn, cmdTexts.ParameterDictionary);
            adapter.DeleteCommand = InnerBuildCommand(cmdTexts.DeleteCommandText, conn, cmdTexts.ParameterDictionary);
            return adapter;
        }

        #region SqlCommandTexts class

        /// <summary>
        /// A parameter declaration as read from XML. Value is kept as raw text and only converted
        /// when a command is built.
        /// </summary>
        private class SqlParameterInfo
        {
            public string ParameterName;
            public DbType DbType;
            /// <summary>
            /// Input is the direction for declarations whose reader does not set Direction, as in
            /// BuildCommand(XmlNode, DbConnection).
            /// </summary>
            public ParameterDirection Direction = ParameterDirection.Input;
            public int Size;
            public string SourceColumn;
            public string Value;
        }

        /// <summary>
        /// One command's text and type, as read from one command element.
        /// </summary>
        private class SqlCommandInfo
        {
            public CommandType CmdType;
            public string CmdText;
        }

        // Command Texts for a Bean.
        private class SqlCommandTexts
        {
            /// <summary>
            /// Read from the optional connectionName attribute; an absent attribute gives an empty
            /// string.
            /// </summary>
            public string ConnectionName;
            public IDictionary<string, SqlParameterInfo> ParameterDictionary;
            public IDictionary<string, SqlCommandInfo> CommandTextDictionary;

            /// <summary>
            /// Each of the four properties returns null when its lowercase key is absent, and
            /// InnerBuildCommand turns that into a null command on the adapter.
            /// </summary>
            public SqlCommandInfo SelectCommandText
            {
                get
                {
                    if (!CommandTextDictionary.ContainsKey("select"))
                    {
                        return null;
                    }
                    return CommandTextDictionary["select"];
                }
            }

            public SqlCommandInfo UpdateCommandText
            {
                get
                {
                    if (!CommandTextDictionary.ContainsKey("update"))
                    {
                        return null;
                    }
                    return CommandTextDictionary["update"];
                }
            }
            public SqlCommandInfo InsertCommandText
            {
                get
                {
                    if (!CommandTextDictionary.ContainsKey("insert"))
                    {
                        return null;
                    }
                    return CommandTextDictionary["insert"];
                }
            }
            public SqlCommandInfo DeleteCommandText
            {
                get
                {
                    if (!CommandTextDictionary.ContainsKey("delete"))
                    {
                        return null;
                    }
                    return CommandTextDictionary["delete"];
                }
            }

            /// <summary>
            /// Both dictionaries are created here, so the loading code can add to them without
            /// checking for null.
            /// </summary>
            public SqlCommandTexts()
            {
                ParameterDictionary = new Dictionary<string, SqlParameterInfo>();
                CommandTextDictionary = new Dictionary<string, SqlCommandInfo>();
            }
        }
        #endregion
    }
}
