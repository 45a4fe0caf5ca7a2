/*
 * Tests for the helper modules: barcode and label building, change logging, SQL and Dapper
 * parameter builders, common extensions, JSON-to-XML conversion, and sync XML and paging. The
 * class derives from TempDirTests, so each test gets a fresh temporary folder with Logger.baseDir
 * inside it, and the folder is deleted on Dispose. Product, OrderParams and SyncRow are fixtures
 * whose attributes and property order decide the expected names and orders in the assertions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Ethics.HelperModules.Barcode;
using Ethics.HelperModules.ChangeTracking;
using Ethics.HelperModules.DataContext;
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.SyncLogic;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    /// <summary>
    /// Change-log fixture: Id supplies PrimaryKey (expected as 7L), DisplayName replaces the logged
    /// property name, and Secret changes between the two objects yet is never reported.
    /// </summary>
    public class Product
    {
        [LoggingPrimaryKey]
        public int Id { get; set; }
        [DisplayName("Product Name")]
        public string Name { get; set; }
        [IgnoreLogging]
        public string Secret { get; set; }
        public decimal? Price { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>
    /// Parameter fixture: the list builder is expected to rename Name, drop Note, and emit NewId as
    /// an Int output parameter; Missing, left null with no attribute, is expected to be absent.
    /// </summary>
    public class OrderParams
    {
        [SqlParameterName("OrderName")]
        public string Name { get; set; }
        public int Qty { get; set; }
        [IgnoreSqlParameter]
        public string Note { get; set; }
        [OutputSqlParameter(ParameterDirection.Output)]
        public int? NewId { get; set; }
        public string Missing { get; set; }
    }

    /// <summary>
    /// Plain row used for JSON, DataTable and XML round trips, and as a type unrelated to Product.
    /// </summary>
    public class SyncRow
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class TextAndDataTests : TempDirTests
    {
        [Fact]
        public void Barcode_JoinsPatternRowsAndSkipsUnknownEntities()
        {
            // Entities are matched to pattern rows by Id; prefixhidden plus ValueToReplaced go
            // into the barcode, while prefix plus ValueToReplacedForLabel go into the label.
            var entities = new List<BarcodeEntities>
            {
                new BarcodeEntities { Id = 1, prefix = "Item:", prefixhidden = "I", ValueToReplaced = "123", ValueToReplacedForLabel = "Shirt" },
                new BarcodeEntities { Id = 2, prefix = "Rs ", prefixhidden = "P", ValueToReplaced = "499", ValueToReplacedForLabel = "499.00" }
            };
            // The row with EntityId 9 has no matching entity and contributes nothing, so the
            // barcode is "I"+"123"+"P"+"499".
            var pattern = new List<BarcodeBoxPatternDetail>
            {
                new BarcodeBoxPatternDetail { EntityId = 1, includeInBarcode = true, inCludeInText = true, lineBreak = true },
                new BarcodeBoxPatternDetail { EntityId = 9, includeInBarcode = true, inCludeInText = true },
                new BarcodeBoxPatternDetail { EntityId = 2, includeInBarcode = true, inCludeInText = true, lineBreak = true }
            };
            var logic = new BarcodeGenerationLogic(entities);

            Assert.Equal("I123P499", logic.GenerateBarcode(pattern, out var label));
            // Each entity's text ends with a newline, and a "<br/>" line follows the first one;
            // the last row also sets lineBreak, but no "<br/>" is expected after it.
            Assert.Equal(string.Join(Environment.NewLine, "Item:Shirt", "<br/>", "Rs 499.00", ""), label.ToString());
            // A null pattern is expected to give an empty barcode and an empty label rather than
            // throw.
            Assert.Equal("", logic.GenerateBarcode(null, out label));
            Assert.Equal("", label.ToString());
        }

        [Fact]
        public void ChangeLog_ListsChangedValuesOnly()
        {
            // The two objects differ in Name, Secret, Price (null to 0) and the time of day of
            // Updated.
            var old = new Product { Id = 7, Name = "Tea", Secret = "a", Price = null, Updated = new DateTime(2026, 1, 1, 9, 0, 0) };
            var now = new Product { Id = 7, Name = "Green Tea", Secret = "b", Price = 0, Updated = new DateTime(2026, 1, 1, 18, 0, 0) };

            // Only Name is expected: Secret is ignored, Price going from null to 0 and a time-only
            // change of Updated are not reported, and UpdatedBy comes from the constructor
            // argument 3.
            var change = Assert.Single(new ChangeLogService(3).GetChanges(old, now));
            Assert.Equal(("Product Name", 7L, "Tea", "Green Tea", (int?)3), (change.PropertyName, change.PrimaryKey, change.OldValue, change.NewValue, change.UpdatedBy));

            now.Price = 12.5m;
            now.Updated = new DateTime(2026, 1, 2);
            // Once Price is 12.5 and Updated falls on another day, both are reported too, in
            // declaration order.
            Assert.Equal(new[] { "Product Name", "Price", "Updated" }, new ChangeLogService(3).GetChanges(old, now).Select(c => c.PropertyName));
            // Comparing against an unrelated type yields no changes.
            Assert.Empty(new ChangeLogService(3).GetChanges(old, new SyncRow()));
        }

        [Fact]
        public void ParameterBuilders_FollowNamesAttributesAndNulls()
        {
            // A missing "@" is added to the name; a null value becomes DBNull.Value and keeps any
            // explicit SqlDbType.
            var p = 5.ToSqlParameter("id");
            Assert.Equal(("@id", (object)5), (p.ParameterName, p.Value));
            Assert.Equal(SqlDbType.Int, ((object)null).ToSqlParameter("@n", SqlDbType.Int).SqlDbType);
            Assert.Equal(DBNull.Value, ((object)null).ToSqlParameter("@n").Value);

            var list = new OrderParams { Name = "Pen", Qty = 2, Note = "x" }.ToSqlParameterList();
            Assert.Equal(new[] { "@OrderName", "@Qty", "@NewId" }, list.Select(x => x.ParameterName));
            Assert.Equal((ParameterDirection.Output, SqlDbType.Int), (list[2].Direction, list[2].SqlDbType));

            var my = ((object)null).ToMySqlParameter("qty");
            Assert.Equal(("@qty", (object)DBNull.Value), (my.ParameterName, my.Value));
            // A name that already starts with "@" keeps a single "@".
            Assert.Equal("@qty", 3.ToMySqlDapperParameter("@qty").ParameterName);

            var order = new OrderParams { Name = "O'Brien", Qty = 3 };
            var dapper = order.ToDapperParameters();
            // Dapper names carry no "@", and the null NewId and Missing are left out here.
            Assert.Equal(new[] { "OrderName", "Qty" }, dapper.ParameterNames);
            Assert.Equal("O'Brien", dapper.Get<string>("OrderName"));
            // Strings are quoted with embedded quotes doubled, ints are written bare, and the
            // pairs are joined by commas after the procedure name.
            Assert.Equal("sp_Order @OrderName='O''Brien',@Qty=3", order.ToDapperInlineStoreProcString("sp_Order"));
            var culture = CultureInfo.CurrentCulture;
            // Running under a comma-decimal culture checks that output ignores the current
            // culture: 12.5 keeps its point, dates use a fixed ISO-style format with milliseconds,
            // and true becomes 1.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("sp_Price @Price=12.5,@On='2026-12-14T09:30:00.000',@Active=1",
                    new { Price = 12.5m, On = new DateTime(2026, 12, 14, 9, 30, 0), Active = true }.ToDapperInlineStoreProcString("sp_Price"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // The constructor argument sets SyncDirection; dParam and dParamZota expose StoreId or
            // StoreCode plus the status passed in.
            var log = new SyncLog(SyncDirection.CPOS_TO_POS) { StoreId = 4, StoreCode = "S4" };
            Assert.Equal(SyncDirection.CPOS_TO_POS, log.SyncDirection);
            Assert.Equal(SyncDirection.POS_TO_CPOS, new SyncLog(SyncDirection.POS_TO_CPOS).SyncDirection);
            Assert.Equal(4, log.dParam("Done").Get<int?>("StoreId"));
            Assert.Equal("S4", log.dParamZota("Done").Get<string>("StoreCode"));
            Assert.Equal("Done", log.dParamZota("Done").Get<string>("Status"));

            // Names are quoted and prefixed with the public schema; an empty name stays empty.
            Assert.Equal("public.\"Users\"", "Users".ToFormatPostresTableName());
            Assert.Equal("", "".ToFormatPostresTableName());
        }

        [Fact]
        public void CommonExtensions_ValidateConvertAndSplice()
        {
            var row = new SyncRow { Id = 1, Name = "a" };
            // JSON keeps declaration order, and null serializes to "" rather than "null".
            Assert.Equal("{\"Id\":1,\"Name\":\"a\"}", row.ToSerialize());
            Assert.Equal("a", row.ToSerialize().ToDeSerialize<SyncRow>().Name);
            Assert.Equal("", ((object)null).ToSerialize());

            Assert.True("+91 98765-43210".IsPhoneNumber());
            Assert.False("12345".IsPhoneNumber());
            Assert.True("a.b@shop.co.in".IsEmail());
            Assert.False("a.b@shop".IsEmail());
            // These two codes differ in one character, and only the first is expected to validate.
            Assert.True("27AAPFU0939F1ZV".ToValidateGST());
            Assert.False("27AAPFU0939F1XV".ToValidateGST());
            Assert.Equal("%tea%", "tea".ToLike());
            Assert.Equal("", ((object)null).ToLike());
            Assert.Equal("a", row.ToFetchOBjectValue("Name"));
            Assert.Equal(DBNull.Value, ((object)null).ToValidateDBNull());

            // Conversion fills the int Id from a long column (9L to 9) and turns DBNull into null.
            var table = new DataTable();
            table.Columns.Add("Id", typeof(long));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(9L, DBNull.Value);
            var rows = table.DataTableToList<SyncRow>();
            Assert.Equal((9, (string)null), (rows[0].Id, rows[0].Name));

            // Splice(index, count) removes and returns the range; a count past the end is clipped,
            // so Splice(0, 10) on three items returns all three and empties the list.
            var items = new List<int> { 1, 2, 3, 4, 5 };
            Assert.Equal(new[] { 2, 3 }, items.Splice(1, 2));
            Assert.Equal(new[] { 1, 4, 5 }, items);
            Assert.Equal(new[] { 1, 4, 5 }, items.Splice(0, 10));
            Assert.Empty(items);
            items = Enumerable.Range(1, 10).ToList();
            Assert.Equal(new[] { 6, 7, 8, 9, 10 }, items.Splice(5, 10));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, items);
        }

        [Fact]
        public void JsonToXml_WrapsObjectsAndArraysUnderTheRoot()
        {
            // The date string is expected to come out unchanged as text.
            Assert.Equal("<Root><a>1</a><d>2026-12-14T10:00:00</d></Root>",
                JsonExtensions.DeserializeXmlNode("{\"a\":1,\"d\":\"2026-12-14T10:00:00\"}", "Root").OuterXml);
            // An array gets the root element, with each item wrapped in the item element name.
            Assert.Equal("<Items><Item><id>1</id></Item><Item><id>2</id></Item></Items>",
                JsonExtensions.DeserializeXmlNode("[{\"id\":1},{\"id\":2}]", "Items", "Item").OuterXml);
            Assert.Equal("<Items><Item>x</Item></Items>",
                JsonExtensions.DeserializeXmlNode(new StringReader("[\"x\"]"), "Items", "Item").OuterXml);
            // Concat reads the first reader to its end, then the second.
            Assert.Equal("ab", new StringReader("a").Concat(new StringReader("b")).ReadToEnd());
        }

        [Fact]
        public void SyncList_SerializesToXmlAndPages()
        {
            // JsonAliasName holds the assembly-qualified row type, from which GetGenericListType
            // builds List<SyncRow>.
            var config = new SyncSqlConfiguration { SyncId = 2, StoreId = 8, PageSize = 10, JsonAliasName = typeof(SyncRow).AssemblyQualifiedName };
            var logic = new SyncLogic.SyncLogic(config);
            string xml = logic.GetXmlSerializeString(new List<SyncRow> { new SyncRow { Id = 1, Name = "Pen" } });
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfSyncRow", xml);
            Assert.Contains("<SyncRow><Id>1</Id><Name>Pen</Name></SyncRow></ArrayOfSyncRow>", xml);
            Assert.Equal(typeof(List<SyncRow>), logic.GetGenericListType);
            // A missing or unresolvable alias gives "", while a null configuration makes
            // GetGenericListType throw.
            Assert.Equal("", new SyncLogic.SyncLogic(new SyncSqlConfiguration()).GetXmlSerializeString(new List<SyncRow>()));
            Assert.Throws<Exception>(() => new SyncLogic.SyncLogic(null).GetGenericListType);
            Assert.Equal("", new SyncLogic.SyncLogic(new SyncSqlConfiguration { JsonAliasName = "No.Such.Row" }).GetXmlSerializeString(new List<SyncRow>()));
            Assert.Equal(("", ""), (new SyncSqlConfiguration().POS_SPName, new SyncSqlConfiguration().CPOS_SPName));

            // TotalPages rounds up RecordCount/PageSize (25/10 gives 3, 5/10 gives 1), PageNumber
            // 0 reads back as 1, and the ids are copied from the configuration.
            var data = new SyncData(config) { RecordCount = 25, PageNumber = 0 };
            Assert.Equal((2, 8, 1, 3), (data.SyncId, data.StoreId, data.PageNumber, data.TotalPages));
            data.RecordCount = 5;
            Assert.Equal(1, data.TotalPages);
            Assert.Equal(10, new SyncData().PageSize);
        }
    }
}
