/*
 * Builds the requests the tests send, in the shapes the client uses, and posts them. Order gives a
 * full order as a mutable JsonObject whose type, payment type and quantity a test can change.
 * PlaceOrderAndInvoiceAsync sends that order to placeorder, then hands the model from the answer
 * to Invoice/GetPageData. That second answer holds the invoice data that later card and bank calls
 * take as activeContext. Card gives the card form, to which each test adds its own order fields.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace TortaVex.Web.Tests
{
    // Requests as the client sends them.
    public static class Api
    {
        // A full order of type 1 (payslips and P60), with delivery, fax and an extra.
        public static JsonObject Order(int orderType = 1, string paymentType = "CARD", int quantity = 4)
        {
            // AsObject needs a JSON object at the root. The three fields set below are left out of
            // the text so each call can choose them.
            var order = JsonNode.Parse(@"{
  ""customerDetails"": { ""TitleID"": 1, ""ForeName"": ""John"", ""Surname"": ""Smith"", ""Address1"": ""1 High Street"", ""Address2"": """",
    ""City"": ""Leeds"", ""Postcode"": ""LS1 1AA"", ""NINumber"": ""AB123456C"", ""TaxCode"": ""1257L"", ""Phone"": ""01130000000"",
    ""Fax"": ""01130000001"", ""Email"": ""john.smith@mail.example"" },
  ""employerDetails"": { ""EmployerName"": ""Acme Ltd"", ""EmployerAddress"": ""2 Mill Lane"", ""EmployerPostcode"": ""LS2 2BB"",
    ""StartDate"": ""2020-04-06"", ""EndDate"": ""2026-03-31"", ""AnnualSalary"": ""28000"", ""SalaryAmountTypeID"": 1, ""SalaryTypeID"": 1 },
  ""itemDetails"": { ""FromDate"": ""2026-01-01"", ""ToDate"": ""2026-04-30"", ""PayslipTypeID"": 4, ""PayslipItemTypeId"": 1,
    ""P60AnnualSalary"": ""28000"", ""P60SalaryAmountTypeID"": 1, ""P60TaxOfficeName"": ""Leeds"", ""P60ReferrenceNumber"": ""123/AB456"",
    ""P60TaxYearID"": 3, ""P60ItemID"": 1, ""P45SalaryAmountTypeID"": 1, ""P45TaxOfficeName"": ""Leeds"", ""P45ReferrenceNumber"": ""123/AB456"",
    ""P45ItemID"": 1, ""P45DOB"": ""1985-05-17"" },
  ""otherDetails"": { ""FullName"": ""John Smith"", ""Address1"": ""5 Park Road"", ""Address2"": """", ""City"": ""Leeds"", ""Postcode"": ""LS3 3CC"",
    ""DeliveryTypeID"": 2, ""FaxRequired"": true, ""EmailRequired"": false, ""Description"": ""Please hurry"" },
  ""extraDetails"": [ { ""ExtraItemID"": 1, ""Description"": ""Logo please"" } ]
}").AsObject();
            order["customerDetails"]["ItemTypeID"] = orderType;
            order["customerDetails"]["PaymentType"] = paymentType;
            order["itemDetails"]["Quantity"] = quantity;
            return order;
        }

        public static async Task<JsonElement> PostAsync(HttpClient client, string url, object body)
        {
            var response = await client.PostAsJsonAsync(url, body);
            var text = await response.Content.ReadAsStringAsync();
            // On failure this shows the URL and the server's answer text. Tests that expect an
            // error status post directly instead.
            Assert.True(response.IsSuccessStatusCode, url + ": " + text);
            return JsonDocument.Parse(text).RootElement;
        }

        // placeorder, then Invoice/GetPageData with the invoice data it answers.
        public static async Task<JsonElement> PlaceOrderAndInvoiceAsync(HttpClient client, JsonObject order)
        {
            var placed = await PostAsync(client, "api/PayslipsOrder/placeorder", order);
            // The body is the model property of placeorder's answer, passed on unchanged as a
            // JsonElement.
            return await PostAsync(client, "api/Invoice/GetPageData", placed.GetProperty("model"));
        }

        // The card form as PayByCard and Payments read it: a Visa card, valid for two more years.
        public static JsonObject Card(string cardHolderAddress2)
        {
            // The expiry year is two years after the current one, so the card stays unexpired
            // whenever the tests run. The issue fields hold placeholders, not a chosen month and
            // year.
            return new JsonObject
            {
                ["CardTypeId"] = 1, ["CardType"] = "Visa", ["CardHolderName"] = "John Smith", ["CardHolderAddress"] = "1 High Street",
                ["CardHolderAddress2"] = cardHolderAddress2, ["CardHolderCity"] = "Leeds", ["CardHolderPostCode"] = "LS1 1AA",
                ["CardNumber"] = "4111111111111111", ["ExpiryMonth"] = "12", ["ExpiryYear"] = (System.DateTime.Today.Year + 2).ToString(),
                ["CardIssue"] = "", ["SecurityCode"] = "123", ["IssueMonth"] = "[Month]", ["IssueYear"] = "[Year]"
            };
        }
    }
}
