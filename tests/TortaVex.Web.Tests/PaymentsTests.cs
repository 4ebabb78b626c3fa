/*
 * Checks the page that pays against an earlier order number. Payment builds the card form with an
 * order number, email, taker and an amount of 20.00. Each test uses its own order numbers, because
 * all tests in the class share the factory's database and Rows counts by order number. Unlike the
 * card page, every answer here comes back with a success status, and errors are read from
 * lblError. The second address line picks the path: QUATANEX is what the tests call offline, while
 * empty and Flat 1 go to the gateway stub.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ThePaymentGateway.PaymentSystem;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class PaymentsTests : IClassFixture<TortaVexFactory>
    {
        private readonly TortaVexFactory _factory;
        private readonly HttpClient _client;

        public PaymentsTests(TortaVexFactory factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
        }

        private static JsonObject Payment(string orderNumber, string cardHolderAddress2)
        {
            var payment = Api.Card(cardHolderAddress2);
            payment["OrderNumber"] = orderNumber;
            payment["Email"] = "john.smith@mail.example";
            payment["OrderTakenBy"] = "Sam";
            payment["Amount"] = "20.00";
            payment["activeContext"] = new JsonObject();
            return payment;
        }

        private Task<JsonElement> SubmitAsync(JsonObject payment)
        {
            return Api.PostAsync(_client, "api/Payments/submitpayments", payment);
        }

        private int Rows(string orderNumber)
        {
            return _factory.Query(db => db.CardDetailsTo.Count(x => x.OrderNumber == orderNumber));
        }

        [Fact]
        public async Task PaymentsData_AnswersTheCardTypesAndTheOrderNumber()
        {
            // The order number is echoed both in the answer and into the activeContext.
            var answer = await Api.PostAsync(_client, "api/Payments/paymentsdata", new { OrderNumber = "RQ123456", activeContext = new { } });

            Assert.Equal("RQ123456", answer.GetProperty("orderNumber").GetString());
            Assert.Equal("RQ123456", answer.GetProperty("activeContext").GetProperty("orderNumber").GetString());
            Assert.Contains("Visa", answer.GetProperty("cardTypes").ToString());
        }

        [Fact]
        public async Task SubmitPayments_Offline_StoresThePayment()
        {
            var answer = await SubmitAsync(Payment("KG100002", "QUATANEX"));

            Assert.Equal("SuccessPayment?OrderNumber=KG100002&email=john.smith@mail.example", answer.GetProperty("redirectUrl").GetString());
            var row = _factory.Query(db => db.CardDetailsTo.Single(x => x.OrderNumber == "KG100002"));
            Assert.Equal("99999999", row.TransactionNumber);
            // The amount text 20.00 is stored as a TotalPrice of 20.0. The transaction number is
            // 99999999, though no answer was queued.
            Assert.Equal(20.0, row.TotalPrice);
        }

        [Fact]
        public async Task SubmitPayments_Online_AnswersTheGatewaysOutcome()
        {
            var answer = await SubmitAsync(Payment("AP100003", ""));
            Assert.Equal("Card declined", answer.GetProperty("lblError").GetString());
            // A declined card stores no row.
            Assert.Equal(0, Rows("AP100003"));

            GatewayTransaction.SetNextUnreachable();
            answer = await SubmitAsync(Payment("AP100003", "Flat 1"));
            // When the gateway can't be reached, the answer holds a fixed message and no row is
            // stored.
            Assert.Equal("Couldn't communicate with payment gateway", answer.GetProperty("lblError").GetString());
            Assert.Equal(0, Rows("AP100003"));

            GatewayTransaction.SetNextAnswer(new GatewayOutput { StatusCode = GatewayOutput.SUCCESS, Message = "AuthCode: 112233" });
            answer = await SubmitAsync(Payment("AP100003", "Flat 1"));
            Assert.Equal("SuccessPayment?OrderNumber=AP100003&email=john.smith@mail.example", answer.GetProperty("redirectUrl").GetString());
            // The text after AuthCode: becomes the transaction number.
            Assert.Equal("112233", _factory.Query(db => db.CardDetailsTo.Single(x => x.OrderNumber == "AP100003").TransactionNumber));
        }

        [Fact]
        public async Task SubmitPayments_ChecksTheOrderNumber()
        {
            // Each of these is refused with the same message: a wrong prefix, seven or nine
            // characters, a space, a letter among the digits, or four letters. The accepted
            // numbers in these tests are two letters and six digits, yet XX123456 is refused, so
            // the letters are checked too.
            foreach (var orderNumber in new[] { "XX123456", "ZN12345", "ZN1234567", "ZN 12345", "ZN12A456", "ZNZN1234" })
            {
                var answer = await SubmitAsync(Payment(orderNumber, ""));

                Assert.Equal("* Please enter Valid Order Number !<br></ul>", answer.GetProperty("lblError").GetString());
                Assert.Equal(0, Rows(orderNumber));
            }
            var none = Payment("", "");
            // An empty order number gets its own message.
            Assert.Equal("* Please enter Previous Order Number !<br></ul>", (await SubmitAsync(none)).GetProperty("lblError").GetString());
            var noExpiryYear = Payment("KG100005", "QUATANEX");
            noExpiryYear["ExpiryYear"] = "";
            // A valid order number on the offline path is still refused without an expiry year.
            Assert.Equal("* Please select Expiry Year !<br></ul>", (await SubmitAsync(noExpiryYear)).GetProperty("lblError").GetString());
            Assert.Equal(0, Rows("KG100005"));
        }

        [Fact]
        public async Task ThreeDSecure_CompletedThroughPaymentsData_RecordsTheTransactionNumber()
        {
            // An offline payment first stores one row for the order, with 99999999.
            await SubmitAsync(Payment("MD100004", "QUATANEX"));
            GatewayTransaction.SetNextAnswer(
                new GatewayOutput { StatusCode = GatewayOutput.THREE_D_SECURE_AUTHENTICATION_REQUIRED, Message = "Issuer authentication required" },
                new TransactionOutputMessage { CrossReference = "XREF2", ThreeDSecureOutputData = new ThreeDSecureOutputData { PaREQ = "PAREQ2", ACSURL = "https://acs.example" } });
            var challenge = await SubmitAsync(Payment("MD100004", "Flat 1"));
            Assert.Equal("https://acs.example", challenge.GetProperty("acsurl").GetString());
            Assert.Equal("PAREQ2", challenge.GetProperty("paREQ").GetString());
            Assert.Equal("XREF2", challenge.GetProperty("crossReference").GetString());
            // The challenge stores a second row, holding the gateway's message as its transaction
            // number.
            Assert.Equal(1, _factory.Query(db => db.CardDetailsTo.Count(x => x.OrderNumber == "MD100004" && x.TransactionNumber == "Issuer authentication required")));

            GatewayTransaction.SetNextAnswer(new GatewayOutput { StatusCode = GatewayOutput.SUCCESS, Message = "AuthCode: 4242" });
            // Completing the challenge takes the order number, PaRES, cross reference and email,
            // with no card fields.
            var answer = await Api.PostAsync(_client, "api/Payments/paymentsdata",
                new { OrderNumber = "MD100004", PaRES = "PARES2", CrossReference = "XREF2", email = "john.smith@mail.example", activeContext = new { } });

            Assert.Equal("SuccessPayment?OrderNumber=MD100004&email=john.smith@mail.example", answer.GetProperty("redirectUrl").GetString());
            Assert.Equal(JsonValueKind.Null, answer.GetProperty("lblError").ValueKind);
            // There are still two rows: the challenge row now holds 4242 and the offline row keeps
            // 99999999. Sorted, 4242 comes first.
            Assert.Equal(new[] { "4242", "99999999" }, _factory.Query(db => db.CardDetailsTo.Where(x => x.OrderNumber == "MD100004").Select(x => x.TransactionNumber).OrderBy(x => x).ToArray()));
        }
    }
}
