using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class PayslipsOrderTests : IClassFixture<TortaVexFactory>
    {
        private readonly TortaVexFactory _factory;

        public PayslipsOrderTests(TortaVexFactory factory)
        {
            _factory = factory;
        }

        [Fact]
        public async Task GetPageData_AnswersEveryListOfTheOrderForm()
        {
            var page = await _factory.CreateClient().GetFromJsonAsync<JsonElement>("api/PayslipsOrder/GetPageData");

            foreach (var list in new[] { "titles", "orderTypes", "salaryTypes", "salaryPaidTypes", "payslipTypes", "taxYears", "deliveryTypes", "extraItemMasters" })
            {
                Assert.True(page.GetProperty(list).GetArrayLength() > 0, list);
            }
            Assert.Equal("Mr", page.GetProperty("titles")[0].GetProperty("title").GetString());
            Assert.Equal(4, page.GetProperty("orderTypes").GetArrayLength());
            Assert.Contains("1st Class Recorded Post (Free of Charge)", page.GetProperty("deliveryTypes").ToString());
        }
    }
}
