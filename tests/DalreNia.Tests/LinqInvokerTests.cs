using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class LinqInvokerTests
    {
        // Tables go in as LinkExtension passes them: a link source by its name, then the features.
        // Each table is bound to its variable by its place in the dictionary.
        [Fact]
        public void LinqStatementJoinsInMemoryFeaturesWithATableByName()
        {
            InMemoryFeatureLayer layer = new InMemoryFeatureLayer();
            string[][] cities = { new[] { "Seattle", "WA" }, new[] { "Detroit", "MI" }, new[] { "Tacoma", "WA" } };
            for (int i = 0; i < cities.Length; i++)
            {
                Feature city = new Feature(new PointShape(i, i));
                city.ColumnValues.Add("Name", cities[i][0]);
                city.ColumnValues.Add("State", cities[i][1]);
                layer.InternalFeatures.Add(city);
            }
            layer.Open();
            Collection<Feature> features = layer.FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
            var states = new List<LinqState> { new LinqState("MI", "Michigan"), new LinqState("WA", "Washington") };
            var tables = new Dictionary<string, object> { { "states", states }, { "features", features } };

            var result = LinqInvoker.Invoke<string>(
                "var result = from f in features join s in states on f.ColumnValues[\"State\"] equals s.Code where s.Name == \"Washington\" select f.ColumnValues[\"Name\"]", tables);

            Assert.Equal(new[] { "Seattle", "Tacoma" }, result.ToArray());
        }

        // A link filter is split into its operands and operators before it is turned into a query.
        [Fact]
        public void FilterIsSplitAfterABracketGroupUpToAOneCharacterLastOperand()
        {
            var filter = new ExpressionNode("([Owners.Name] == \"Ann\")||x");
            Assert.Equal(new[] { "([Owners.Name] == \"Ann\")", "||", "x" }, filter.Nodes.Select(n => n.Expression));
        }
    }

    public class LinqState
    {
        public LinqState(string code, string name) { Code = code; Name = name; }
        public string Code { get; }
        public string Name { get; }
    }
}
