/*
 * Checks the SQL that the SQL Server feature source builds, with no server running. Each test
 * opens an offline subclass whose constructor records every ExecutingSqlStatement event. Its
 * OpenCore swallows the SqlException, so Open completes and queries can still be issued. Run then
 * issues one call and expects it to throw. It also asserts that exactly one statement of the given
 * type was raised and hands back that statement's text. The last test opens a layer against the
 * same dead endpoint, and creates the Oracle source in a throwaway AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    /// <summary>
    /// SQL Server and Oracle can't run here, so the sources are pointed at a closed port on
    /// 127.0.0.1: each statement is read from ExecutingSqlStatement, which is raised before the
    /// connection is opened, and the opening then fails.
    /// </summary>
    public class DatabaseFeatureSourceTests
    {
        /// <summary>
        /// The column list the source puts before every NoColumns feature query: the geometry as
        /// WKB, then the id column. The expected statements append their WHERE parts to it.
        /// </summary>
        private const string Select = "SELECT [geom].STAsBinary() as [geom],[id] FROM roads";

        /// <summary>
        /// Port 0 makes the OS choose a free loopback port. Stopping the listener leaves that port
        /// closed when the string is returned, so a connection is refused quickly. Connect
        /// Timeout=1 caps the wait at one second.
        /// </summary>
        private static string UnreachableServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "Data Source=127.0.0.1," + port + ";Connect Timeout=1;User ID=sa;Password=none";
        }

        /// <summary>
        /// Opens without the server: the geometry column is given, and the first statement that
        /// needs the server (the spatial type lookup) fails and is let go.
        /// </summary>
        private sealed class OfflineMsSql2008FeatureSource : MsSql2008FeatureSource
        {
            /// <summary>
            /// Holds the event arguments raised since the last Clear, in the order the source
            /// raised them. Run and the transaction test read it by index.
            /// </summary>
            public readonly List<ExecutingSqlStatementMsSql2008FeatureSourceEventArgs> Statements = new List<ExecutingSqlStatementMsSql2008FeatureSourceEventArgs>();

            public OfflineMsSql2008FeatureSource() : base(UnreachableServer(), "roads", "id", 4326)
            {
                CustomGeometryColumnName = "geom";
                ExecutingSqlStatement += (sender, e) => Statements.Add(e);
            }

            /// <summary>
            /// Only SqlException is caught, so any other failure during Open still fails the test.
            /// </summary>
            protected override void OpenCore()
            {
                try { base.OpenCore(); }
                catch (SqlException) { }
            }

            /// <summary>
            /// Single() fails the test if the call raised no statement or more than one. This shows
            /// the query stopped at the first statement that reached the server.
            /// </summary>
            public string Run(Action query, ExecutingSqlStatementType expectedType)
            {
                Statements.Clear();
                Assert.Throws<SqlException>(query);
                Assert.Equal(expectedType, Statements.Single().ExecutingSqlStatementType);
                return Statements[0].SqlStatement;
            }
        }

        [Fact]
        public void MsSql2008QueriesBuildTheirStatements()
        {
            var source = new OfflineMsSql2008FeatureSource();
            source.Open();

            // Ids go inside one parenthesised OR list. The quote in o'k is doubled to o''k, so the
            // literal stays closed.
            Assert.Equal(Select + " WHERE (id='7' OR id='o''k');", source.Run(() => source.GetFeaturesByIds(new[] { "7", "o'k" }, ReturningColumnsType.NoColumns), ExecutingSqlStatementType.GetFeaturesByIds));
            // A column-value query reports the GetFeaturesByIds type. With no WhereClause set, it
            // gets no trailing semicolon.
            Assert.Equal(Select + " where [name] = 'Pune'", source.Run(() => source.GetFeaturesByColumnValue("name", "Pune", new string[0]), ExecutingSqlStatementType.GetFeaturesByIds));
            Assert.Equal(Select + ";", source.Run(() => source.GetAllFeatures(ReturningColumnsType.NoColumns), ExecutingSqlStatementType.GetAllFeatures));
            Assert.Equal("SELECT COUNT(*) FROM roads", source.Run(() => source.GetCount(), ExecutingSqlStatementType.GetCount));
            Assert.Equal("DECLARE @polygon01 geometry;select Top 1 @polygon01 = geom from roads WHERE geom is not null;Select @polygon01 = @polygon01.STUnion(geom.STEnvelope()).STEnvelope() from roads WHERE geom is not null;select @polygon01.STAsBinary()",
                source.Run(() => source.GetBoundingBox(), ExecutingSqlStatementType.GetBoundingBox));
            // A query by extent first asks whether the table has a spatial index to name in it.
            Assert.StartsWith("SELECT sys.tables.name from sys.spatial_index_tessellations, sys.tables where sys.tables.name='roads'",
                source.Run(() => source.GetFeaturesInsideBoundingBox(new RectangleShape(0, 10, 10, 0), ReturningColumnsType.NoColumns), ExecutingSqlStatementType.BuildIndex));
        }

        [Fact]
        public void MsSql2008WhereClauseJoinsTheFeatureQueries()
        {
            var source = new OfflineMsSql2008FeatureSource { WhereClause = "WHERE kind = 'a'" };
            source.Open();

            // For GetAllFeatures the WhereClause is appended as given, after two spaces. The id
            // and column-value queries drop the leading WHERE and wrap the upper-cased remainder
            // in AND ( … ), so 'a' appears as 'A'.
            Assert.Equal(Select + "  WHERE kind = 'a';", source.Run(() => source.GetAllFeatures(ReturningColumnsType.NoColumns), ExecutingSqlStatementType.GetAllFeatures));
            Assert.Equal(Select + " WHERE (id='7')  AND ( KIND = 'A');", source.Run(() => source.GetFeaturesByIds(new[] { "7" }, ReturningColumnsType.NoColumns), ExecutingSqlStatementType.GetFeaturesByIds));
            // The bounding-box batch starts its filter with 1=1, so the clause can be joined with
            // AND before the not-null test.
            Assert.Contains("from roads WHERE 1=1 AND ( KIND = 'A') AND geom is not null Select", source.Run(() => source.GetBoundingBox(), ExecutingSqlStatementType.GetBoundingBox));
            Assert.Equal(Select + " where [name] = 'Pune' AND ( KIND = 'A');", source.Run(() => source.GetFeaturesByColumnValue("name", "Pune", new string[0]), ExecutingSqlStatementType.GetFeaturesByIds));
            // The caller's own statements are left as they are.
            Assert.Equal("DELETE FROM roads", source.Run(() => source.ExecuteNonQuery("DELETE FROM roads"), ExecutingSqlStatementType.ExecuteNonQuery));
        }

        [Fact]
        public void MsSql2008TransactionsBuildTheirStatements()
        {
            var source = new OfflineMsSql2008FeatureSource();
            source.Open();
            // Feature(1, 2, "8") is a point with id "8". The INSERT carries no id column, while
            // the edited feature's id "7" becomes the UPDATE's WHERE.
            var added = new Feature(1, 2, "8");
            added.ColumnValues["name"] = "Ravi's";
            var edited = new Feature(3, 4, "7");
            edited.ColumnValues["name"] = "Ravi's";

            // Added and edited features that fail are counted in the result.
            source.Statements.Clear();
            source.BeginTransaction();
            source.AddFeature(added);
            source.UpdateFeature(edited);
            TransactionResult result = source.CommitTransaction();
            Assert.Equal(2, result.TotalFailureCount);
            // Two statements were raised, so the failed INSERT did not stop the UPDATE. Each
            // failure went into TotalFailureCount instead of being thrown.
            Assert.All(source.Statements, s => Assert.Equal(ExecutingSqlStatementType.CommitTransactionEx, s.ExecutingSqlStatementType));
            Assert.Equal("INSERT INTO roads (geom,[name]) VALUES(Geometry::STGeomFromWKB(@Geometry,4326),'Ravi''s');", source.Statements[0].SqlStatement);
            Assert.Equal("UPDATE roads SET geom=Geometry::STGeomFromWKB(@Geometry,4326),[name]='Ravi''s' WHERE id='7';", source.Statements[1].SqlStatement);

            // A failed delete ends the commit.
            source.BeginTransaction();
            source.DeleteFeature("7");
            // Unlike the add and update failures, a failing DELETE makes CommitTransaction throw,
            // and no further statement follows it.
            Assert.Equal("DELETE FROM roads WHERE (id='7');", source.Run(() => source.CommitTransaction(), ExecutingSqlStatementType.CommitTransactionEx));
        }

        [Fact]
        public void OpeningAnUnreachableServerFails()
        {
            // No custom geometry column is set here, so Open itself must query the spatial data
            // type. That lookup is the only statement raised before the connection fails.
            var layer = new MsSql2008FeatureLayer(UnreachableServer(), "roads", "id");
            var types = new List<ExecutingSqlStatementType>();
            ((MsSql2008FeatureSource)layer.FeatureSource).ExecutingSqlStatement += (sender, e) => types.Add(e.ExecutingSqlStatementType);

            Assert.Throws<SqlException>(() => layer.Open());
            Assert.Equal(ExecutingSqlStatementType.GetSpatialDataType, Assert.Single(types));

            // The Oracle source reaches the server through its wrapper assembly, which is not
            // here; it is tried in an AppDomain of its own, as the source leaves an assembly
            // resolver behind.
            AppDomain domain = AppDomain.CreateDomain("oracle", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static method inside the other domain. The ArgumentException
                // thrown there is rethrown in this domain, where its message is checked.
                var error = Assert.Throws<ArgumentException>(() => domain.DoCallBack(CreateOracleFeatureSource));
                Assert.Equal("Oracle dependencies cannot be found.", error.Message);
            }
            finally
            {
                // Unloading in finally discards the resolver the Oracle source registered, even
                // when an assertion above fails.
                AppDomain.Unload(domain);
            }
        }

        private static void CreateOracleFeatureSource()
        {
            // The constructor alone raises the error, so this connection string is never used to
            // connect.
            new OracleFeatureSource("Data Source=127.0.0.1:1/none;User Id=none;Password=none", "roads", "id");
        }
    }
}
