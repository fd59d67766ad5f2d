using System;
using System.Data.Objects;
using System.Linq;
using ServerLogic;
using ServerLogic.Models;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Started program")]
    public class ModelTests
    {
        [Fact]
        public void EveryEntitySetOfTheModelMapsToTheStore()
        {
            // LoadConfiguration builds the connection string first; what it starts after that needs
            // the web host, which a test doesn't have.
            try
            {
                ConfigurationManager.Instance.LoadConfiguration();
            }
            catch (System.TypeInitializationException)
            {
            }
            using (var context = new WebEntities(ConfigurationManager.Instance.EntityConnectionString))
            {
                var sets = typeof(WebEntities).GetProperties()
                    .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ObjectSet<>))
                    .ToList();
                Assert.Equal(44, sets.Count);
                foreach (var set in sets)
                {
                    var query = (ObjectQuery)set.GetValue(context, null);
                    Assert.Contains("[dbo].", query.ToTraceString());
                    // Read on PostgreSQL through the stand-in: the set's tables and columns exist.
                    ((System.Collections.IEnumerable)query).GetEnumerator().MoveNext();
                }
                // A derived type reads its own table joined to its base.
                Assert.Contains("[Rack]", context.Locations.OfType<Rack>().ToTraceString());
                Assert.NotEmpty(context.General.ToList());
            }
        }
    }
}
