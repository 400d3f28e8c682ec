/*
 * Tests that a category code maps to the names of every contract-type mapping listing it, in
 * mapping order, with an empty list for an unknown code.
 */
using AlneDex.ReferenceData.Mvc.Client.Helpers;
using Xunit;

namespace AlneDex.ReferenceData.Mvc.Client.Tests
{
    public class TypeContractCategoryTests : RefDataTest
    {
        [Fact]
        public void Get_GivesTheNameOfEveryMappingThatListsTheCategory()
        {
            Assert.Equal(new[] { "Supplies", "Services" }, TypeContractCategoryBaseCacheManager.Instance.Get("30000000"));
            Assert.Equal(new[] { "Supplies" }, TypeContractCategoryBaseCacheManager.Instance.Get("03000000"));
        }

        [Fact]
        public void Get_UnknownCategory_GivesAnEmptyList()
        {
            Assert.Empty(TypeContractCategoryBaseCacheManager.Instance.Get("99999999"));
        }
    }
}
