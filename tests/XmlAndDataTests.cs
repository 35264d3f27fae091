/*
 * Covers XmlHelper's typed attribute readers and node editors, and DataLayerFactory, which builds
 * ADO.NET commands and data adapters from an XML configuration of beans. Each attribute reader has
 * an XmlNode form and an XmlReader form with the same rules. A missing attribute gives the
 * default, and a value that fails to convert throws unless a default is given. The data tests load
 * DalConfig into DataLayerFactory, open an in-memory SQLite database with a USERS table, and run
 * the configured commands on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Ease.Helpers;
using Mono.Data.Sqlite;
using Xunit;

namespace Tests
{
    public class XmlAndDataTests
    {
        /// <summary>
        /// One item element with an attribute for each reader, including an empty value, an
        /// unparseable one and a value too large for Int32.
        /// </summary>
        const string Attrs = "<r><item n=\"5\" u=\"7\" big=\"-9000000000\" d=\"2.5\" b=\"1\" f=\"False\" e=\"storedprocedure\""
            + " t=\"2020-01-02\" us=\"01/02/2020\" bad=\"x\" empty=\"\"><sub>a<i>b</i></sub></item></r>";

        [Fact]
        public void ReadsAttributesOfANode()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Attrs);
            XmlNode item = doc.SelectSingleNode("r/item");
            // A child's value is its inner XML, markup included; a missing child gives an empty
            // string.
            Assert.Equal("a<i>b</i>", XmlHelper.ReadXmlChildNodeValue(item, "sub"));
            Assert.Equal("", XmlHelper.ReadXmlChildNodeValue(item, "none"));
            Assert.Equal("5", XmlHelper.ReadXmlAttrValue(item, "n"));
            Assert.Equal("def", XmlHelper.ReadXmlAttrValue(item, "none", "def"));
            // A null node gives the default instead of throwing.
            Assert.Equal("def", XmlHelper.ReadXmlAttrValue((XmlNode)null, "n", "def"));
            Assert.Equal(5, XmlHelper.ReadXmlAttrValueInt32(item, "n"));
            // With a default supplied, an unparseable value gives the default rather than an
            // error.
            Assert.Equal(3, XmlHelper.ReadXmlAttrValueInt32(item, "bad", 3));
            Assert.Equal(7u, XmlHelper.ReadXmlAttrValueUInt32(item, "u"));
            Assert.Equal(-9000000000L, XmlHelper.ReadXmlAttrValueInt64(item, "big"));
            Assert.Equal(-9000000000L, XmlHelper.ReadXmlAttrValueUInt64(item, "big"));
            Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(item, "d"));
            // Booleans accept 1 as true, as well as True or False.
            Assert.True(XmlHelper.ReadXmlAttrValueBoolean(item, "b"));
            Assert.False(XmlHelper.ReadXmlAttrValueBoolean(item, "f"));
            Assert.True(XmlHelper.ReadXmlAttrValueBoolean(item, "bad", true));
            // The true argument makes enum names match ignoring case; an empty value gives the
            // default, and a name that is not a member throws ArgumentException.
            Assert.Equal(CommandType.StoredProcedure, XmlHelper.ReadXmlAttrValueEnum(item, "e", CommandType.Text, true));
            Assert.Equal(CommandType.Text, XmlHelper.ReadXmlAttrValueEnum(item, "empty", CommandType.Text, true));
            Assert.Equal(new DateTime(2020, 1, 2), XmlHelper.ReadXmlAttrValueDateTime(item, "t", DateTime.MinValue));
            // Marking the attribute required turns an empty value into an exception whose message
            // says required, and a bad number without a default throws one that says invalid.
            Assert.Contains("required", Assert.Throws<Exception>(() => XmlHelper.ReadXmlAttrValue(item, "empty", true)).Message);
            Assert.Contains("invalid", Assert.Throws<Exception>(() => XmlHelper.ReadXmlAttrValueInt32(item, "bad")).Message);
            Assert.Throws<ArgumentException>(() => XmlHelper.ReadXmlAttrValueEnum(item, "bad", CommandType.Text, true));

            // numbers and dates read the same whatever the current culture
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes one half as 0,5 and dates day first, so reading 2.5 and taking
                // 01/02/2020 as January 2 show that both readers parse in a fixed culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(item, "d"));
                Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(item, "d", 0));
                Assert.Equal(new DateTime(2020, 1, 2), XmlHelper.ReadXmlAttrValueDateTime(item, "us", DateTime.MinValue));
                // The XmlReader overloads follow the same rules once the reader is positioned on
                // the item element.
                using (var reader = XmlReader.Create(new StringReader(Attrs)))
                {
                    reader.ReadToFollowing("item");
                    Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(reader, "d"));
                    Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(reader, "d", 0));
                    Assert.Equal(new DateTime(2020, 1, 2), XmlHelper.ReadXmlAttrValueDateTime(reader, "us", DateTime.MinValue));
                }
            }
            finally
            {
                // Restoring the culture keeps later tests on the thread's original settings.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadsAttributesFromAReader()
        {
            using (var reader = XmlReader.Create(new StringReader(Attrs)))
            {
                reader.ReadToFollowing("item");
                Assert.Equal("def", XmlHelper.ReadXmlAttrValue(reader, "none", "def"));
                Assert.Equal(5, XmlHelper.ReadXmlAttrValueInt32(reader, "n"));
                Assert.Equal(7u, XmlHelper.ReadXmlAttrValueUInt32(reader, "u", 0));
                Assert.Equal(-9000000000L, XmlHelper.ReadXmlAttrValueInt64(reader, "big", 0));
                Assert.Equal(2.5, XmlHelper.ReadXmlAttrValueDouble(reader, "d"));
                Assert.True(XmlHelper.ReadXmlAttrValueBoolean(reader, "b"));
                Assert.Equal(CommandType.StoredProcedure, XmlHelper.ReadXmlAttrValueEnum(reader, "e", CommandType.Text, true));
                Assert.Equal(new DateTime(2020, 1, 2), XmlHelper.ReadXmlAttrValueDateTime(reader, "t", DateTime.MinValue));
                // On a reader, a missing attribute marked required throws too.
                Assert.Contains("required", Assert.Throws<Exception>(() => XmlHelper.ReadXmlAttrValue(reader, "none", true)).Message);
                Assert.Contains("invalid", Assert.Throws<Exception>(() => XmlHelper.ReadXmlAttrValueDouble(reader, "bad")).Message);
            }
        }

        [Fact]
        public void EditsAndWritesXml()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r a=\"1\" c=\"3\"/>");
            // The edits below show an update in place, insertion after a named attribute, and
            // removal.
            XmlNode child = XmlHelper.AddChildNode(doc.DocumentElement, XmlNodeType.Element, "child");
            // A second write to the same name replaces the value rather than adding another
            // attribute.
            XmlHelper.AddUpdateXmlAttr(child, "x", "1");
            XmlHelper.AddUpdateXmlAttr(child, "x", "2");
            // b is inserted right after a, which is why it ends up before c.
            XmlHelper.AddUpdateXmlAttrAfter(doc.DocumentElement, "b", "2", "a");
            // Since none does not exist, the existing c just gets the new value where it stands.
            XmlHelper.AddUpdateXmlAttrAfter(doc.DocumentElement, "c", "4", "none");
            // An empty value removes a, and the null value below leaves no gone attribute either.
            XmlHelper.AddUpdateXmlAttr(doc.DocumentElement, "a", "");
            XmlHelper.AddUpdateXmlAttrAfter(doc.DocumentElement, "gone", null, "a");
            Assert.Equal("<r b=\"2\" c=\"4\"><child x=\"2\" /></r>", doc.OuterXml);
            // Children are indented by two spaces; a leading byte order mark and Windows line
            // endings are stripped so the text compares the same on every platform.
            Assert.Equal("<r b=\"2\" c=\"4\">\n  <child x=\"2\" />\n</r>", XmlHelper.GetIndentedXmlText(doc).TrimStart('\uFEFF').Replace("\r\n", "\n"));
        }

        const string DalConfig = @"<dal><sqlCommandTextsCollection>
  <sqlCommandTexts bean=""USER"">
    <parameters>
      <parameter name=""@ID"" dbType=""Int32"" sourceColumn=""ID"" />
      <parameter name=""@NAME"" dbType=""String"" size=""20"" sourceColumn=""NAME"" />
      <parameter name=""@MIN"" dbType=""Int32"" value=""2"" />
    </parameters>
    <select>SELECT ID, NAME FROM USERS WHERE ID&gt;=@MIN ORDER BY ID</select>
    <insert>INSERT INTO USERS (ID, NAME) VALUES (@ID, @NAME)</insert>
    <update>UPDATE USERS SET NAME=@NAME WHERE ID=@ID</update>
    <delete>DELETE FROM USERS WHERE ID=@ID</delete>
    <rename cmdType=""Text"">UPDATE USERS SET NAME=@NAME WHERE ID=@ID OR ID=-@ID</rename>
    <empty />
  </sqlCommandTexts>
  <sqlCommandTexts bean=""READER"">
    <select>SELECT NAME FROM USERS</select>
  </sqlCommandTexts>
</sqlCommandTextsCollection></dal>";

        /// <summary>
        /// Loads the configuration again for each test, so no test depends on which one ran first,
        /// and opens a database that lives only as long as the connection.
        /// </summary>
        static SqliteConnection OpenDatabase()
        {
            var doc = new XmlDocument();
            doc.LoadXml(DalConfig);
            DataLayerFactory.LoadDalConfiguration(doc.DocumentElement);
            var conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
            using (var create = conn.CreateCommand())
            {
                create.CommandText = "CREATE TABLE USERS (ID INTEGER PRIMARY KEY, NAME TEXT)";
                create.ExecuteNonQuery();
            }
            return conn;
        }

        static void Insert(SqliteConnection conn, int id, string name)
        {
            // The insert command gets its parameters from the bean, so only their values are set
            // here.
            using (var insert = DataLayerFactory.BuildCommand("USER", "insert", conn))
            {
                insert.Parameters["@ID"].Value = id;
                insert.Parameters["@NAME"].Value = name;
                Assert.Equal(1, insert.ExecuteNonQuery());
            }
        }

        [Fact]
        public void RunsConfiguredCommandsOnADatabase()
        {
            using (var conn = OpenDatabase())
            {
                Insert(conn, 1, "ann");
                Insert(conn, 2, "bob");
                Insert(conn, 3, "cy");

                using (var rename = DataLayerFactory.BuildCommand("USER", "rename", conn))
                {
                    // The command holds only the bean parameters its text names, @ID and @NAME,
                    // not @MIN.
                    Assert.Equal(2, rename.Parameters.Count);
                    rename.Parameters["@ID"].Value = 2;
                    rename.Parameters["@NAME"].Value = "bo";
                    rename.ExecuteNonQuery();
                }

                // Command text can also be passed directly and still takes the bean's parameters,
                // so @MIN defaults to 2 and rows 2 and 3 are counted.
                using (var count = DataLayerFactory.BuildCommand("USER", "SELECT COUNT(*) FROM USERS WHERE ID>=@MIN", CommandType.Text, conn))
                    Assert.Equal(2L, count.ExecuteScalar());

                // The adapter's select uses @MIN as well, so only the rows with IDs 2 and 3 are
                // filled.
                var adapter = DataLayerFactory.CreateDataAdapter("USER", SqliteFactory.Instance, conn);
                var table = new DataTable();
                adapter.Fill(table);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("bo", MiscHelper.GetDataCellValue(table.Rows[0], "NAME", ""));
                Assert.Equal("cy", table.Rows[1]["NAME"]);

                // Update runs the bean's insert for the new row and its update for the changed
                // one; refilling shows row 4 after rows 2 and 3.
                table.Rows.Add(4L, "dee");
                table.Rows[1]["NAME"] = "cyd";
                adapter.Update(table);
                table = new DataTable();
                adapter.Fill(table);
                Assert.Equal(new object[] { 4L, "dee" }, table.Rows[2].ItemArray);
                Assert.Equal("cyd", table.Rows[1]["NAME"]);

                // a bean with only a select gives a read-only adapter
                adapter = DataLayerFactory.CreateDataAdapter("READER", SqliteFactory.Instance, conn);
                Assert.Null(adapter.UpdateCommand);
                Assert.Equal(4, adapter.Fill(new DataTable()));
            }
        }

        [Fact]
        public void BuildsACommandFromItsOwnNode()
        {
            var doc = new XmlDocument();
            // Parameter values are converted by dbType, and the select adds 41, -5 and 6 to get
            // 42.
            doc.LoadXml("<cmd><parameters><parameter name=\"@N\" dbType=\"Int64\" value=\"41\" />"
                + "<parameter name=\"@S\" dbType=\"SByte\" value=\"-5\" /><parameter name=\"@D\" dbType=\"Double\" value=\"0.5\" />"
                + "</parameters><select cmdType=\"Text\">SELECT @N+@S+6, @D</select></cmd>");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 0.5 still has to read as one half, so parameter values are parsed
            // without regard to the current culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (var conn = OpenDatabase())
                using (var cmd = DataLayerFactory.BuildCommand(doc.DocumentElement, conn))
                {
                    Assert.Equal((sbyte)-5, cmd.Parameters["@S"].Value);
                    Assert.Equal(0.5, cmd.Parameters["@D"].Value);
                    Assert.Equal(42L, cmd.ExecuteScalar());
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // @X appears in the text but has no declared parameter, so building the command throws
            // KeyNotFoundException.
            doc.LoadXml("<cmd><select>SELECT 1, @X</select></cmd>");
            using (var conn = OpenDatabase())
                Assert.Throws<KeyNotFoundException>(() => DataLayerFactory.BuildCommand(doc.DocumentElement, conn));

            // the documented form: cmdType on the node and the procedure call as its text
            doc.LoadXml("<insert cmdType=\"StoredProcedure\"><parameters><parameter name=\"@A\" dbType=\"Int32\" value=\"1\" />"
                + "</parameters> sp_test @A </insert>");
            using (var conn = new System.Data.SqlClient.SqlConnection())
            using (var cmd = DataLayerFactory.BuildCommand(doc.DocumentElement, conn))
            {
                Assert.Equal(CommandType.StoredProcedure, cmd.CommandType);
                Assert.Equal("sp_test", cmd.CommandText);
                Assert.Equal(1, cmd.Parameters["@A"].Value);
            }
        }

        [Fact]
        public void UnknownBeansAndCommandsAreRefused()
        {
            using (var conn = OpenDatabase())
            {
                // An unknown bean, a command element with no text, and text naming an undeclared
                // parameter all throw KeyNotFoundException, while CreateDataAdapter puts the
                // unknown bean's name in its message.
                Assert.Throws<KeyNotFoundException>(() => DataLayerFactory.BuildCommand("NONE", "select", conn));
                Assert.Throws<KeyNotFoundException>(() => DataLayerFactory.BuildCommand("USER", "empty", conn));
                Assert.Throws<KeyNotFoundException>(() => DataLayerFactory.BuildCommand("USER", "SELECT @Y", CommandType.Text, conn));
                Assert.Contains("NONE", Assert.Throws<Exception>(() => DataLayerFactory.CreateDataAdapter("NONE", SqliteFactory.Instance, conn)).Message);
            }
        }
    }
}
