/*
 * Drives the order form's API through the in-memory host of TortaVexFactory. The tests read the
 * form's lookup lists, post orders built by Api.Order, and then read the rows those orders left
 * through the factory's Query. Every test in the class shares one factory, so they all share one
 * database file. Most database checks are therefore keyed on the customer ID that placeorder
 * answers, and the failure test compares a count it takes before its posts. Order type, payment
 * method and single fields are varied by editing the body Api.Order builds before it is posted.
 */
using System.Linq;
using System.Net;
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

            // Each list must be non-empty, and its name is passed as the assertion message, so a
            // failure says which list was empty.
            foreach (var list in new[] { "titles", "orderTypes", "salaryTypes", "salaryPaidTypes", "payslipTypes", "taxYears", "deliveryTypes", "extraItemMasters" })
            {
                Assert.True(page.GetProperty(list).GetArrayLength() > 0, list);
            }
            // The first title must be Mr, and exactly four order types must be listed, which lines
            // up with the types 1 to 4 that the placeorder tests send.
            Assert.Equal("Mr", page.GetProperty("titles")[0].GetProperty("title").GetString());
            Assert.Equal(4, page.GetProperty("orderTypes").GetArrayLength());
            // ToString on a JSON array gives its raw JSON text, so this finds the delivery type's
            // name anywhere in the list without knowing its position or property name.
            Assert.Contains("1st Class Recorded Post (Free of Charge)", page.GetProperty("deliveryTypes").ToString());
        }

        [Fact]
        public async Task PlaceOrder_StoresTheOrderAndAnswersItsInvoiceData()
        {
            // This is order type 1 paid by CARD, and the e-mail is overwritten so that the stored
            // value can be traced back to this request.
            var order = Api.Order(1, "CARD");
            order["customerDetails"]["Email"] = "jo@ab.uk";
            var answer = await Api.PostAsync(_factory.CreateClient(), "api/PayslipsOrder/placeorder", order);

            Assert.Equal("Invoice Created Successfully", answer.GetProperty("msg").GetString());
            var model = answer.GetProperty("model");
            // Here customerID comes back as a JSON number, so GetInt32 reads it, and every
            // database check below is keyed on it.
            int customerId = model.GetProperty("customerID").GetInt32();
            // The invoice number is ZN followed by the customer ID padded to six digits, so
            // customer 42 gives ZN000042.
            Assert.Equal("ZN" + customerId.ToString("000000"), model.GetProperty("invoiceNumber").GetString());
            // A CARD order answers type Invoice, whereas the BANK order in the next test answers
            // Bank.
            Assert.Equal("Invoice", model.GetProperty("type").GetString());
            Assert.Equal("TortavexLtd", model.GetProperty("company").GetString());

            // Only the e-mail was set above, so the surname, employer, quantity, tax office,
            // delivery type, fax flag and extra item come from the body Api.Order builds. Single
            // fails unless exactly one row of each kind was written for this customer.
            Assert.Equal("Smith", _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).Surname));
            Assert.Equal("jo@ab.uk", _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).Email));
            Assert.Equal("Acme Ltd", _factory.Query(db => db.EmployerMaster.Single(x => x.CustomerId == customerId).EmployerName));
            Assert.Equal(4, _factory.Query(db => db.PayslipDetails.Single(x => x.CustomerId == customerId).Quantity));
            Assert.Equal("Leeds", _factory.Query(db => db.P60details.Single(x => x.CustomerId == customerId).TaxOfficeName));
            Assert.Equal(2, _factory.Query(db => db.DeliveryDetails.Single(x => x.CustomerId == customerId).DeliveryTypeId));
            Assert.True(_factory.Query(db => db.AdditionalInformation.Single(x => x.CustomerId == customerId).FaxRequired));
            Assert.Equal(1, _factory.Query(db => db.ExtraDetails.Single(x => x.CustomerId == customerId).ExtraItemId));
        }

        [Fact]
        public async Task PlaceOrder_StoresTheItemsOfItsOrderTypeAndTheStatusOfItsPayment()
        {
            var client = _factory.CreateClient();

            // Order type 4 paid by BANK writes P45 details, with the date of birth stored as the
            // text 1985-05-17, and leaves the customer at order status 16.
            var p45 = (await Api.PostAsync(client, "api/PayslipsOrder/placeorder", Api.Order(4, "BANK"))).GetProperty("model");
            int p45Customer = p45.GetProperty("customerID").GetInt32();
            Assert.Equal("Bank", p45.GetProperty("type").GetString());
            Assert.Equal("1985-05-17", _factory.Query(db => db.P45details.Single(x => x.CustomerId == p45Customer).Dob));
            // Neither payslip nor P60 rows may exist for an order of type 4.
            Assert.False(_factory.Query(db => db.PayslipDetails.Any(x => x.CustomerId == p45Customer) || db.P60details.Any(x => x.CustomerId == p45Customer)));
            Assert.Equal(16, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == p45Customer).OrderStatusId));

            // Order type 2 stores payslips without P60 and leaves status 1, while order type 3
            // below stores P60 without payslips; type 1 in the previous test stored both.
            var google = (await Api.PostAsync(client, "api/PayslipsOrder/placeorder", Api.Order(2, "GOOGLE"))).GetProperty("model");
            int googleCustomer = google.GetProperty("customerID").GetInt32();
            Assert.True(_factory.Query(db => db.PayslipDetails.Any(x => x.CustomerId == googleCustomer)));
            Assert.False(_factory.Query(db => db.P60details.Any(x => x.CustomerId == googleCustomer)));
            Assert.Equal(1, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == googleCustomer).OrderStatusId));

            var p60 = (await Api.PostAsync(client, "api/PayslipsOrder/placeorder", Api.Order(3, "PPAL"))).GetProperty("model");
            int p60Customer = p60.GetProperty("customerID").GetInt32();
            Assert.True(_factory.Query(db => db.P60details.Any(x => x.CustomerId == p60Customer)));
            Assert.False(_factory.Query(db => db.PayslipDetails.Any(x => x.CustomerId == p60Customer)));
        }

        [Fact]
        public async Task PlaceOrder_FailingACheck_AnswersItsMessageAndStoresNothing()
        {
            var client = _factory.CreateClient();
            // The count is taken first because other tests of this class store customers in the
            // same database, so only the difference matters.
            int customers = _factory.Query(db => db.CustomerMaster.Count());

            var noForename = Api.Order();
            // Only one field is spoiled per body, so each post fails on that field's check alone.
            noForename["customerDetails"]["ForeName"] = "";
            var response = await client.PostAsJsonAsync("api/PayslipsOrder/placeorder", noForename);
            // A failed check answers 400 with the bare message as the body rather than JSON, so
            // the body is read as a string.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Please enter your ForeName!", await response.Content.ReadAsStringAsync());

            var noEmployerPostcode = Api.Order();
            // A single space is refused just like an empty string, so the check treats
            // whitespace-only values as missing. From here on only the message is compared, not
            // the status.
            noEmployerPostcode["employerDetails"]["EmployerPostcode"] = " ";
            response = await client.PostAsJsonAsync("api/PayslipsOrder/placeorder", noEmployerPostcode);
            Assert.Equal("Please enter your Employer Post Code !", await response.Content.ReadAsStringAsync());

            // Order type 0 lies outside the listed types and is refused.
            var noOrderType = Api.Order(0);
            response = await client.PostAsJsonAsync("api/PayslipsOrder/placeorder", noOrderType);
            Assert.Equal("Please select valid order type.", await response.Content.ReadAsStringAsync());

            // None of the three refused posts may have added a customer row.
            Assert.Equal(customers, _factory.Query(db => db.CustomerMaster.Count()));
        }
    }
}
