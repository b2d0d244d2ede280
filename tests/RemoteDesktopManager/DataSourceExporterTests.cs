/*
 * Serializes a DataSourceExporter holding an XML data source and an SQLite data source through
 * XmlSerializer into a string and reads it back. It then checks that each comes back in the same
 * order as its own subclass, with the name, file name and administrator flag the test set.
 */
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Xunit;

namespace Tests.RemoteDesktopManager
{
    public class DataSourceExporterTests
    {
        [Fact]
        public void TheDataSourceListRoundTripsThroughXml()
        {
            var exporter = new DataSourceExporter();
            var local = new XmlConnectionDataSource { Name = "Local", FileName = "/tmp/local.xml" };
            local.Context.IsAdministrator = true;
            exporter.DataSourceList.Add(local);
            exporter.DataSourceList.Add(new SQLiteConnectionDataSource { Name = "Shared" });
            var serializer = new XmlSerializer(typeof(DataSourceExporter));
            var writer = new StringWriter();

            serializer.Serialize(writer, exporter);
            var read = (DataSourceExporter)serializer.Deserialize(new StringReader(writer.ToString()));

            var readLocal = Assert.IsType<XmlConnectionDataSource>(read.DataSourceList[0]);
            // Comparing one tuple checks all four values in a single assertion; the ID is never
            // set by the test, so this shows that whatever ID local carried survives the round
            // trip.
            Assert.Equal((local.ID, "Local", "/tmp/local.xml", true), (readLocal.ID, readLocal.Name, readLocal.FileName, readLocal.Context.IsAdministrator));
            Assert.Equal("Shared", Assert.IsType<SQLiteConnectionDataSource>(read.DataSourceList[1]).Name);
        }
    }
}
