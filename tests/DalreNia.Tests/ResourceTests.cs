using System;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ExceptionMessageComesFromExceptionDescription()
        {
            // The exact wording is pinned, so any change to the message text fails here.
            var e = Assert.Throws<InvalidOperationException>(() => Validator.CheckFeatureSourceIsNotInTransaction(true));
            Assert.Equal("The feature source is in a transaction. Commit or roll back the transaction first.", e.Message);
        }
    }
}
