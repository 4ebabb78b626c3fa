/*
 * Checks the card page for an order just placed. Each test places a new card order through Api, so
 * it finds rows by its own customer ID. Each test calls SetNextAnswer just before the submit that
 * should get that answer, since the stub uses it for one transaction only. The second address line
 * picks the path: A1P gives what the tests call offline, while null, empty and Flat 1 go through
 * the gateway stub. A 3-D Secure challenge is finished by posting PaRES and CrossReference to
 * paybycarddata.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ThePaymentGateway.Common;
using ThePaymentGateway.PaymentSystem;
using Xunit;

namespace TortaVex.Web.Tests
{
    public class PayByCardTests : IClassFixture<TortaVexFactory>
    {
        private readonly TortaVexFactory _factory;
        private readonly HttpClient _client;

        public PayByCardTests(TortaVexFactory factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
        }

        // A new card order with its invoice, and the card form for it.
        private async Task<(int CustomerId, JsonObject Request)> CardOrderAsync(string cardHolderAddress2)
        {
            var invoice = await Api.PlaceOrderAndInvoiceAsync(_client, Api.Order(1, "CARD"));
            var request = Api.Card(cardHolderAddress2);
            request["CustomerID"] = invoice.GetProperty("invoicedata").GetProperty("customerID").GetString();
            // Reparsed from raw text so the context is a mutable JsonNode, which the 3-D Secure
            // test indexes for its invoiceNumber.
            request["activeContext"] = JsonNode.Parse(invoice.GetProperty("invoicedata").GetRawText());
            return (int.Parse(request["CustomerID"].GetValue<string>()), request);
        }

        /// <summary>
        /// Unlike Api.PostAsync, this asserts nothing, so tests can check the 400 answers that
        /// declined or invalid cards get.
        /// </summary>
        private async Task<(HttpStatusCode Status, JsonElement Answer)> SubmitAsync(JsonObject request)
        {
            var response = await _client.PostAsJsonAsync("api/PayByCard/submitcarddetail", request);
            return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
        }

        [Fact]
        public async Task PayByCardData_AnswersTheItemsAndTheCardTypes()
        {
            var (_, request) = await CardOrderAsync("");

            var answer = await Api.PostAsync(_client, "api/PayByCard/paybycarddata", request);

            Assert.Contains("You have purchased 8 item(s)", answer.GetProperty("lblItems").GetString());
            Assert.Contains("Total Amount Payable: £94.85", answer.GetProperty("lblItems").GetString());
            Assert.Contains("Maestro", answer.GetProperty("cardTypes").ToString());
        }

        [Fact]
        public async Task SubmitCardDetail_Offline_StoresTheCardAndPointsToSubmitOrder()
        {
            var (customerId, request) = await CardOrderAsync("A1P");

            var (status, answer) = await SubmitAsync(request);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("SubmitOrder?CustomerID=" + customerId, answer.GetProperty("redirectUrl").GetString());
            Assert.Equal("CARD", answer.GetProperty("activeContext").GetProperty("paymentMethod").GetString());
            // Nothing was queued for the gateway, yet the card is stored with transaction number
            // 99999999.
            Assert.Equal("99999999", _factory.Query(db => db.CardDetails.Single(x => x.CustomerId == customerId).TransactionNumber));

            // A second submit for the same customer replaces the stored card; Single would throw
            // if it had added a row.
            request["CardHolderName"] = "J Smith";
            await SubmitAsync(request);
            Assert.Equal("J Smith", _factory.Query(db => db.CardDetails.Single(x => x.CustomerId == customerId).FullName));
        }

        [Fact]
        public async Task SubmitCardDetail_Online_AnswersTheGatewaysOutcome()
        {
            var (customerId, request) = await CardOrderAsync(null);

            var (status, answer) = await SubmitAsync(request);
            // With no answer queued, the stub declines. The page then answers 400 with the
            // gateway's message and stores no row.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Card declined", answer.GetProperty("errorMessage").GetString());
            Assert.False(_factory.Query(db => db.CardDetails.Any(x => x.CustomerId == customerId)));

            GatewayTransaction.SetNextAnswer(new GatewayOutput { StatusCode = GatewayOutput.DUPLICATE_TRANSACTION, Message = "Duplicate transaction",
                PreviousTransactionResult = new PreviousTransactionResult { StatusCode = new NullableInt(5), Message = "Card declined" } });
            (status, answer) = await SubmitAsync(request);
            // For a duplicate, the message joins the gateway's own text and the previous result's
            // text with a line break.
            Assert.Equal("Duplicate transaction<br />Card declined", answer.GetProperty("errorMessage").GetString());

            GatewayTransaction.SetNextAnswer(new GatewayOutput { StatusCode = GatewayOutput.SUCCESS, Message = "AuthCode: 654321" });
            (status, answer) = await SubmitAsync(request);
            Assert.Equal(HttpStatusCode.OK, status);
            // The online path points to SubmitOrder.aspx and the offline one to SubmitOrder, both
            // with the customer ID.
            Assert.Equal("SubmitOrder.aspx?CustomerID=" + customerId, answer.GetProperty("redirectUrl").GetString());
            // The amount goes to the gateway in pence: £94.85 becomes 9485.
            Assert.Equal(9485, CardDetailsTransaction.LastAmount);
            // The transaction number is the text after AuthCode: in the gateway's message.
            Assert.Equal("654321", _factory.Query(db => db.CardDetails.Single(x => x.CustomerId == customerId).TransactionNumber));
        }

        [Fact]
        public async Task SubmitCardDetail_ChecksTheCard()
        {
            var (customerId, request) = await CardOrderAsync("A1P");

            // Each case clones the valid request and changes one field, so each error message
            // comes from that field alone.
            async Task<string> ErrorOf(string field, string value)
            {
                var wrong = (JsonObject)request.DeepClone();
                wrong[field] = value;
                var (status, answer) = await SubmitAsync(wrong);
                Assert.Equal(HttpStatusCode.BadRequest, status);
                return answer.GetProperty("errorMessage").GetString();
            }

            // Spaces make the number invalid, and so does a length of 8 digits.
            Assert.Equal("* Please enter a valid Card Number !<br></ul>", await ErrorOf("CardNumber", "4111 1111 1111 1111"));
            Assert.Equal("* Please enter a valid Card Number !<br></ul>", await ErrorOf("CardNumber", "41111111"));
            Assert.Equal("* Please select valid Expiry Month, Expiry Year !<br></ul>", await ErrorOf("ExpiryYear", "2020"));
            Assert.Equal("* Please select Expiry Year !<br></ul>", await ErrorOf("ExpiryYear", ""));
            // With this card type, a letter or a fourth digit makes the security code invalid.
            Assert.Equal("* Please enter a valid Security Code !<br></ul>", await ErrorOf("SecurityCode", "12a"));
            Assert.Equal("* Please enter a valid Security Code !<br></ul>", await ErrorOf("SecurityCode", "1234"));

            var maestro = (JsonObject)request.DeepClone();
            // This card type asks for issue dates. The empty month and the [Year] placeholder each
            // give their own message, joined in one answer.
            maestro["CardType"] = "Maestro";
            maestro["IssueMonth"] = "";
            var (_, answer) = await SubmitAsync(maestro);
            Assert.Equal("* Please select Issue Month  !<br>* Please select Issue Year  !<br></ul>", answer.GetProperty("errorMessage").GetString());

            // A1P is the offline path, yet none of the invalid requests stored a card.
            Assert.False(_factory.Query(db => db.CardDetails.Any(x => x.CustomerId == customerId)));
        }

        [Fact]
        public async Task ThreeDSecure_CompletedThroughPayByCardData_RecordsTheTransaction()
        {
            var (customerId, request) = await CardOrderAsync("Flat 1");
            // The challenge answer carries a cross reference and the issuer's PaREQ and ACS URL.
            GatewayTransaction.SetNextAnswer(
                new GatewayOutput { StatusCode = GatewayOutput.THREE_D_SECURE_AUTHENTICATION_REQUIRED, Message = "Issuer authentication required" },
                new TransactionOutputMessage { CrossReference = "XREF1", ThreeDSecureOutputData = new ThreeDSecureOutputData { PaREQ = "PAREQ1", ACSURL = "https://acs.example" } });
            var (status, challenge) = await SubmitAsync(request);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("https://acs.example", challenge.GetProperty("acsurl").GetString());
            Assert.Equal("PAREQ1", challenge.GetProperty("paREQ").GetString());
            // TermURL is where the issuer sends the client back, with the customer ID and the
            // invoice number as order number.
            Assert.EndsWith("/ThreeDSecureLandingPage.aspx?CustomerID=" + customerId + "&OrderNumber=" + request["activeContext"]["invoiceNumber"], challenge.GetProperty("termURL").GetString());
            // While the challenge is open, the stored transaction number holds the gateway's
            // message.
            Assert.Equal("Issuer authentication required", _factory.Query(db => db.CardDetails.Single(x => x.CustomerId == customerId).TransactionNumber));

            request["PaRES"] = "PARES1";
            request["CrossReference"] = challenge.GetProperty("crossReference").GetString();
            GatewayTransaction.SetNextAnswer(new GatewayOutput { StatusCode = GatewayOutput.SUCCESS, Message = "AuthCode: 777" });
            var answer = await Api.PostAsync(_client, "api/PayByCard/paybycarddata", request);

            Assert.Equal("SubmitOrder.aspx?CustomerID=" + customerId, answer.GetProperty("redirectUrl").GetString());
            Assert.Equal(JsonValueKind.Null, answer.GetProperty("errorMessage").ValueKind);
            Assert.Equal("777", _factory.Query(db => db.CardDetails.Single(x => x.CustomerId == customerId).TransactionNumber));
            // Completing the challenge stores the auth code, leaves errorMessage null and sets the
            // order status to 1.
            Assert.Equal(1, _factory.Query(db => db.CustomerMaster.Single(x => x.CustomerId == customerId).OrderStatusId));
        }
    }
}
