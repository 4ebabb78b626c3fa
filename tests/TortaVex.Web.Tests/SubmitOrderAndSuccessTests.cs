/*
 * Follows an order past placeorder, through Invoice page data, submitorderdata for each payment
 * method, and successdata with or without a payment flag. Each step checks the redirect that the
 * answer names, the confirmation files written under the factory's folder, the value recorded on
 * the invoice, and the mails caught by the factory's SMTP server. SubmitOrderAsync and
 * SuccessAsync pass the invoice data along as the activeContext the next endpoint expects, copying
 * it into a mutable JsonNode first. Most tests share one MailFactory and its client.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class SubmitOrderAndSuccessTests : IClassFixture<MailFactory>
    {
        private readonly MailFactory _factory;
        private readonly HttpClient _client;

        public SubmitOrderAndSuccessTests(MailFactory factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
        }

        // placeorder, Invoice and SubmitOrder for one payment method: the SubmitOrder answer.
        private static async Task<JsonElement> SubmitOrderAsync(HttpClient client, string paymentMethod)
        {
            // Only GOOGLE and PPAL are placed with their own payment method. Every other method is
            // placed as a CARD order and switched only in the context sent to submitorderdata.
            var invoice = await Api.PlaceOrderAndInvoiceAsync(client, Api.Order(1, paymentMethod == "GOOGLE" || paymentMethod == "PPAL" ? paymentMethod : "CARD"));
            // JsonElement is read-only, so the invoice data is reparsed into a JsonNode before
            // PaymentMethod is set on it.
            var activeContext = JsonNode.Parse(invoice.GetProperty("invoicedata").GetRawText());
            activeContext["PaymentMethod"] = paymentMethod;
            // GetValue<string> needs customerID in the invoice data to be a JSON string and would
            // throw on a number, unlike the placeorder model, where it is read with GetInt32.
            return await Api.PostAsync(client, "api/SubmitOrder/submitorderdata",
                new JsonObject { ["CustomerID"] = activeContext["customerID"].GetValue<string>(), ["activeContext"] = activeContext });
        }

        private static Task<JsonElement> SuccessAsync(HttpClient client, JsonElement activeContext, string flag)
        {
            // With a null flag the context is sent alone; otherwise the named property (google or
            // bank in these tests) is added with the value 1.
            var request = new JsonObject { ["activeContext"] = JsonNode.Parse(activeContext.GetRawText()) };
            if (flag != null)
            {
                request[flag] = "1";
            }
            return Api.PostAsync(client, "api/Success/successdata", request);
        }

        [Fact]
        public async Task SubmitOrderData_WritesTheConfirmationRecordsItAndAnswersTheNextPage()
        {
            // Each tuple pairs a payment method with the prefix of its confirmation file and the
            // page that submitorderdata should redirect to.
            foreach (var (method, folder, page) in new[] {
                ("CARD", "_txtconfirmations", "Success"), ("TELEPHONE ONLINE", "_txtconfirmations", null), ("BANK", "_bankconfirmations", "PayByBank"),
                ("TELEPHONE BANK", "_bankconfirmations", "PayByBank"), ("GOOGLE", "_googleconfirmations", "PayByGoogle"), ("PPAL", "_PayPalConfirmations", "PayByPaypal") })
            {
                var answer = await SubmitOrderAsync(_client, method);

                var context = answer.GetProperty("activeContext");
                string invoiceNumber = context.GetProperty("invoiceNumber").GetString();
                string name = folder + "\\" + invoiceNumber + "_john.smith@mail.example.txt";
                // The tuple for TELEPHONE ONLINE carries null, yet its redirect is still expected
                // to be Success, as for CARD.
                Assert.Equal(method == "TELEPHONE ONLINE" ? "Success" : page, answer.GetProperty("redirectUrl").GetString());
                Assert.Equal("Payslips and P60", context.GetProperty("payType").GetString());
                // The invoice's Email column is expected to hold this confirmation name rather
                // than a bare address.
                Assert.Equal(name, _factory.Query(db => db.InvoiceMaster.Single(x => x.InvoiceNumber == invoiceNumber).Email));
                string confirmation = File.ReadAllText(Path.Combine(_factory.Folder, name));
                Assert.Contains("Order No: " + invoiceNumber, confirmation);
                // Every method here places order type 1, so each confirmation carries the same
                // total.
                Assert.Contains("Grand Total= £94.85", confirmation);
            }

            // Invoice page data is requested twice for one order of type 4, and submitting the
            // second answer must still redirect to Success.
            var placed = await Api.PostAsync(_client, "api/PayslipsOrder/placeorder", Api.Order(4, "CARD"));
            await Api.PostAsync(_client, "api/Invoice/GetPageData", placed.GetProperty("model"));
            var again = await Api.PostAsync(_client, "api/Invoice/GetPageData", placed.GetProperty("model"));
            var reloaded = JsonNode.Parse(again.GetProperty("invoicedata").GetRawText());
            reloaded["PaymentMethod"] = "CARD";
            var submitted = await Api.PostAsync(_client, "api/SubmitOrder/submitorderdata", new JsonObject { ["CustomerID"] = reloaded["customerID"].GetValue<string>(), ["activeContext"] = reloaded });
            Assert.Equal("Success", submitted.GetProperty("redirectUrl").GetString());
        }

        // A server and a folder for each mailing, so that each counts only its own mails and files.
        [Fact]
        public async Task SuccessData_WithGoogleOrBank_MailsTheCompanyAndTheCustomer()
        {
            foreach (var (method, flag) in new[] { ("GOOGLE", "google"), ("BANK", "bank") })
            {
                using (var factory = new MailFactory())
                {
                    var client = factory.CreateClient();
                    var context = (await SubmitOrderAsync(client, method)).GetProperty("activeContext");
                    string invoiceNumber = context.GetProperty("invoiceNumber").GetString();

                    var answer = await SuccessAsync(client, context, flag);

                    Assert.Equal(invoiceNumber, answer.GetProperty("invoiceNumber").GetString());
                    // The successdata answer repeats the invoice number but returns activeContext
                    // as null.
                    Assert.Equal(JsonValueKind.Null, answer.GetProperty("activeContext").ValueKind);
                    var mails = factory.Smtp.ReceivedEmail;
                    // Exactly two mails are expected, and the Single calls below also fail if one
                    // address received both.
                    Assert.Equal(2, mails.Length);
                    var company = mails.Single(x => x.ToAddresses[0].Address == "orders@payslips.example");
                    Assert.Equal("Payslips/P60 Order No: " + invoiceNumber, company.Subject);
                    Assert.Contains(invoiceNumber + "_john.smith@mail.example.html", company.Data);
                    // Opening the invoice HTML with FileShare.None succeeds only when no other
                    // handle holds the file, so this fails if the file was still open after
                    // mailing.
                    File.Open(Path.Combine(factory.Folder, "wwwroot", "Invoices\\" + invoiceNumber + "_john.smith@mail.example.html"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                    var customer = mails.Single(x => x.ToAddresses[0].Address == "john.smith@mail.example");
                    Assert.Contains("Dear John Smith", customer.MessageParts[0].BodyData);
                    // After submit and success, exactly one bank confirmation is expected in
                    // wwwroot for the bank pass and none for the Google pass.
                    var bankConfirmations = Directory.GetFiles(Path.Combine(factory.Folder, "wwwroot"), "_bankconfirmations*");
                    Assert.Equal(flag == "bank" ? 1 : 0, bankConfirmations.Length);
                    if (flag == "bank")
                    {
                        Assert.Contains("Grand Total= £94.85", File.ReadAllText(bankConfirmations[0]));
                    }
                }
            }
        }

        [Fact]
        public async Task SuccessData_WithoutAFlag_AnswersTheDeliveryMessageAndMailsNothing()
        {
            var context = (await SubmitOrderAsync(_client, "CARD")).GetProperty("activeContext");

            var answer = await SuccessAsync(_client, context, null);

            // Without a flag the answer carries a delivery message. The order type 1 body, which
            // the order test stores with delivery type 2, gives the next-day text, ending in a
            // comma and a space.
            Assert.Equal("through Royal Mail post, on the next working day before 1.00 PM, ", answer.GetProperty("deliveryMessage").GetString());
            Assert.Equal(context.GetProperty("invoiceNumber").GetString(), answer.GetProperty("invoiceNumber").GetString());

            var firstClass = Api.Order(4, "CARD");
            // DeliveryTypeID 1 gives the one-to-three-day text, which ends in a comma with no
            // trailing space; both texts are compared exactly.
            firstClass["otherDetails"]["DeliveryTypeID"] = 1;
            var invoice = await Api.PlaceOrderAndInvoiceAsync(_client, firstClass);
            // This invoice data goes straight to successdata, without passing through
            // submitorderdata.
            answer = await SuccessAsync(_client, invoice.GetProperty("invoicedata"), null);
            Assert.Equal("through Royal Mail post, within 1 to 3 working day(s),", answer.GetProperty("deliveryMessage").GetString());
            // Neither call without a flag may have sent any mail.
            Assert.Empty(_factory.Smtp.ReceivedEmail);
        }
    }
}
