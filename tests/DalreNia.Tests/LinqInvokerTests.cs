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
        public void LinqStatementJoinsTablesByName()
        {
            var features = new Collection<LinqCity> { new LinqCity("Seattle", "WA"), new LinqCity("Detroit", "MI"), new LinqCity("Tacoma", "WA") };
            var states = new List<LinqState> { new LinqState("MI", "Michigan"), new LinqState("WA", "Washington") };
            var tables = new Dictionary<string, object> { { "states", states }, { "features", features } };

            var result = LinqInvoker.Invoke<string>(
                "var result = from f in features join s in states on f.State equals s.Code where s.Name == \"Washington\" select f.Name", tables);

            Assert.Equal(new[] { "Seattle", "Tacoma" }, result.ToArray());
        }
    }

    public class LinqCity
    {
        public LinqCity(string name, string state) { Name = name; State = state; }
        public string Name { get; }
        public string State { get; }
    }

    public class LinqState
    {
        public LinqState(string code, string name) { Code = code; Name = name; }
        public string Code { get; }
        public string Name { get; }
    }
}
