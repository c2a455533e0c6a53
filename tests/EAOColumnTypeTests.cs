using System;
using System.Linq;
using WebExtras.JQDataTables;
using Xunit;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tests
{
    public class EAOColumnTypeTests
    {
        /// <summary>
        /// As the README's example sends them, the names in lower case are DataTables' column types.
        /// </summary>
        [Fact]
        public void NamesInLowerCaseAreDataTablesColumnTypes()
        {
            Assert.Equal(new[] { "string", "numeric", "date", "html" },
                         Enum.GetNames(typeof(EAOColumnType)).Select(n => n.ToLowerInvariant()));
        }
    }
}
