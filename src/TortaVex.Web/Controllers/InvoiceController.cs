/*
 * Serves one POST endpoint that builds an order invoice for a customer. It reads the customer's
 * card, order, address and extras rows through the EF Core context. Each ordered item becomes one
 * entry in each of three parallel comma-separated strings: quantities, descriptions and amounts.
 * GenerateInvoice turns those strings into an absolutely positioned HTML page, sums the amounts
 * into the total, passes that total and the invoice to the data provider, and writes the HTML to a
 * file under the web root. The two methods share state through instance fields, so GetPageData
 * must fill them before calling GenerateInvoice. The response combines the HTML, the ActiveContext
 * values GenerateInvoice set, the redirect page and a short HTML purchase summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Models.Entities;
using TortaVex.Web.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace TortaVex.Web.Controllers
{

    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so the
    /// routes below sit under api/Invoice. [ApiController] makes an invalid request body fail model
    /// binding with a 400 before the action runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class InvoiceController : ControllerBase
    {
        /// <summary>
        /// Writer for the invoice file, used only by the using block at the end of GenerateInvoice,
        /// which also disposes it.
        /// </summary>
        StreamWriter oWriter;
        /// <summary>
        /// Customer id copied from the request in GetPageData. It stays 0 when the request id is
        /// not positive. It feeds the redirect suffix, the TotalCost update and the inserted
        /// invoice row.
        /// </summary>
        int CustomerID;
        /// <summary>
        /// EF Core context that GetPageData queries for each customer table, always filtering on
        /// CustomerId.
        /// </summary>
        private readonly Renberel_TortavexContext _context;
        /// <summary>
        /// Provider through which GenerateInvoice writes the recomputed total and inserts the
        /// finished invoice row.
        /// </summary>
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;
        /// <summary>
        /// Supplies the invoice file extension and the web-root subfolder name used to name and
        /// place the invoice file.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings;
        /// <summary>
        /// Provides WebRootPath, the base folder the invoice file is written under.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        /// <summary>
        /// Card holder details, trimmed, from the customer's CardDetails row. They stay empty
        /// strings when no such row exists.
        /// </summary>
        string m_CardHolderName = "";
        string m_CardHolderAddress1 = "";
        string m_CardHolderAddress2 = "";
        string m_CardHolderCity = "";
        string m_CardHolderPostCode = "";
        /// <summary>
        /// Three parallel comma-separated lists with one entry per invoice line at the same
        /// position in each: quantity, description, and amount with a leading pound sign. For
        /// example "2,1" goes with "Item,Fax Required" and "£25.00,£4.95". GenerateInvoice splits
        /// them on commas to lay out the rows.
        /// </summary>
        string m_OrderQty = "";
        string m_OrderDesc = "";
        string m_OrderAmount = "";
        /// <summary>
        /// Order total as text. GetPageData first takes it from the stored TotalCost, then
        /// GenerateInvoice replaces it with the sum of m_OrderAmount.
        /// </summary>
        string m_OrderTotal = "";
        string m_Reference = "";
        string m_Type = "";
        string m_Company = "";
        /// <summary>
        /// Upper-cased name and address printed in the invoice's address block. They are taken from
        /// the billing record and then replaced by the delivery record when one exists.
        /// </summary>
        string m_DeliveryName = "";
        string m_DeliveryAddress1 = "";
        string m_DeliveryAddress2 = "";
        string m_DeliveryCity = "";
        string m_DeliveryPostCode = "";
        /// <summary>
        /// Redirect target returned to the client. When the request supplies a RedirectString, it
        /// is replaced by that string plus a CustomerID query parameter.
        /// </summary>
        string m_RedirectPage = "Order.asp";
        /// <summary>
        /// The invoice number and e-mail together form the invoice file name. The invoice number is
        /// also printed on the page and stored with the invoice row.
        /// </summary>
        string InvoiceNumber = "";
        string EmailAddress = "";

        /// <summary>
        /// Returned to the client as invoicedata. GetPageData sets the customer id, e-mail, invoice
        /// number and stored total. GenerateInvoice adds the raw item lists and the summed
        /// quantity, and overwrites the total.
        /// </summary>
        ActiveContext activeContext = new ActiveContext();
        /// <summary>
        /// Folder the invoice file is written to. GenerateInvoice sets it from the web root and the
        /// configured folder name just before writing.
        /// </summary>
        string sFolder = "";

        /// <summary>
        /// Receives the four dependencies through constructor injection and only stores them.
        /// </summary>
        public InvoiceController(IOptions<SiteConfigurationSettings> siteConfigurationSettings, Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider, IWebHostEnvironment env)
        {
            _siteConfigurationSettings = siteConfigurationSettings;
            _env = env;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
        }

        /// <summary>
        /// POST api/Invoice/GetPageData. Collects the customer's invoice lines into the order
        /// fields, has GenerateInvoice render, store and write the invoice, then builds the
        /// purchase summary. The database reads below are synchronous calls.
        /// </summary>
        [HttpPost("GetPageData")]
        public async Task<ActionResult<object>> GetPageData([FromBody] InvoiceData invoiceData)
        {

            // A zero or negative id skips every lookup. The invoice is then still rendered,
            // written and inserted, but with no lines, a total of 0 and CustomerID 0.
            if (invoiceData.CustomerID > 0)
            {
                CustomerID = invoiceData.CustomerID;
                activeContext.CustomerID = CustomerID.ToString();

                //Get Card Details
                CardDetails cardDetails;
                // SingleOrDefault returns null when the customer has no card row and throws when
                // there is more than one. At most one card row per customer is therefore expected.
                cardDetails = _context.CardDetails.Where(c => c.CustomerId == CustomerID).SingleOrDefault();
                if (cardDetails != null)
                {
                    m_CardHolderName = cardDetails.FullName.Trim().ToString();
                    m_CardHolderAddress1 = cardDetails.Address1.Trim().ToString();
                    // The ?. operator leaves the field null when the column is null, instead of
                    // calling Trim on it.
                    m_CardHolderAddress2 = cardDetails.Address2?.Trim();
                    m_CardHolderCity = cardDetails.City.Trim().ToString();
                    m_CardHolderPostCode = cardDetails.Postcode.Trim().ToString();
                }

                //Get PayslipDetails
                PayslipDetails payslipDetails;
                // Only the first payslip row found is priced. Include loads the related item type
                // because its Price and AdditionalCost are read below.
                payslipDetails = _context.PayslipDetails.Include(x => x.PayslipItemType).Where(x => x.CustomerId == CustomerID).FirstOrDefault();
                if (payslipDetails != null)
                {
                    string QtyPrice = "";

                    // A quantity above 3 costs the base price plus AdditionalCost for each payslip
                    // past the third. With Price 30 and AdditionalCost 5, quantity 5 gives (5 - 3)
                    // * 5 + 30 = 40. Convert.ToInt16 throws if Quantity does not fit a 16-bit
                    // integer.
                    if (System.Convert.ToInt16(payslipDetails.Quantity) > 3)
                    {
                        double Price = (System.Convert.ToDouble(payslipDetails.Quantity) - 3) * System.Convert.ToDouble(payslipDetails.PayslipItemType.AdditionalCost) + System.Convert.ToDouble(payslipDetails.PayslipItemType.Price);
                        QtyPrice = Price.ToString();
                    }
                    else if (System.Convert.ToInt16(payslipDetails.Quantity) == 2)
                    {
                        double Price = System.Convert.ToDouble(payslipDetails.PayslipItemType.Price) - 5;
                        QtyPrice = Price.ToString();
                    }
                    else if (System.Convert.ToInt16(payslipDetails.Quantity) == 1)
                    {
                        double Price = System.Convert.ToDouble(payslipDetails.PayslipItemType.Price) - 10;
                        QtyPrice = Price.ToString();
                    }
                    else
                    {
                        double Price = System.Convert.ToDouble(payslipDetails.PayslipItemType.Price);
                        QtyPrice = Price.ToString();
                    }

                    // The double is turned into text and parsed back as decimal so it can be
                    // formatted with two places; for example 40 becomes "40.00". Both conversions
                    // use the current culture.
                    decimal DFormatted = System.Convert.ToDecimal(QtyPrice);
                    QtyPrice = DFormatted.ToString("0.00");
                    // Each list gets a comma before the new entry unless it is still empty, which
                    // keeps the three lists aligned by position. The quantity is the stored count,
                    // while the amount is the priced total for that count.
                    if (m_OrderQty == "") { m_OrderQty = payslipDetails.Quantity.ToString(); } else { m_OrderQty = m_OrderQty + "," + payslipDetails.Quantity.ToString(); }
                    if (m_OrderDesc == "") { m_OrderDesc = payslipDetails.PayslipItemType.PayslipItemType.ToString(); } else { m_OrderDesc = m_OrderDesc + "," + payslipDetails.PayslipItemType.PayslipItemType.ToString(); }
                    if (m_OrderAmount == "") { m_OrderAmount = "£" + QtyPrice; } else { m_OrderAmount = m_OrderAmount + ",£" + QtyPrice; }
                }


                P60details p60Details;
                // Include loads the P60 item so its name and price can be read. Only the first P60
                // row for the customer is used.
                p60Details = _context.P60details.Include(x => x.P60item).Where(x => x.CustomerId == CustomerID).FirstOrDefault();
                if (p60Details != null)
                {
                    // A P60 adds one line with quantity 1 at the item's own price, formatted to
                    // two places.
                    if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                    if (m_OrderDesc == "") { m_OrderDesc = p60Details.P60item.P60itemName.ToString(); } else { m_OrderDesc = m_OrderDesc + "," + p60Details.P60item.P60itemName.ToString(); }
                    if (m_OrderAmount == "") { m_OrderAmount = "£" + System.Convert.ToDecimal(p60Details.P60item.Price).ToString("0.00"); } else { m_OrderAmount = m_OrderAmount + ",£" + System.Convert.ToDecimal(p60Details.P60item.Price).ToString("0.00"); }
                }

                P45details p45Details;
                p45Details = _context.P45details.Include(x => x.P45item).Where(x => x.CustomerId == CustomerID).FirstOrDefault();
                if (p45Details != null)
                {
                    // The P45 line comes after the P60 line. The invoice order is therefore
                    // payslips, P60, P45, delivery, fax and e-mail options, then extras.
                    if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                    if (m_OrderDesc == "") { m_OrderDesc = p45Details.P45item.P45itemName.ToString(); } else { m_OrderDesc = m_OrderDesc + "," + p45Details.P45item.P45itemName.ToString(); }
                    if (m_OrderAmount == "") { m_OrderAmount = "£" + System.Convert.ToDecimal(p45Details.P45item.Price).ToString("0.00"); } else { m_OrderAmount = m_OrderAmount + ",£" + System.Convert.ToDecimal(p45Details.P45item.Price).ToString("0.00"); }
                }

                //Get Billing Address
                CustomerMaster BillingAddress;
                // The billing address fills the address block first. SingleOrDefault throws if the
                // customer has more than one CustomerMaster row.
                BillingAddress = _context.CustomerMaster.Where(x => x.CustomerId == CustomerID).SingleOrDefault();
                if (BillingAddress != null)
                {
                    // The space is a char literal; string concatenation turns it into text between
                    // the upper-cased forename and surname.
                    m_DeliveryName = BillingAddress.Forename.ToString().ToUpper() + ' ' + BillingAddress.Surname.ToString().ToUpper();
                    m_DeliveryAddress1 = BillingAddress.Address1.ToString().ToUpper();
                    m_DeliveryAddress2 = BillingAddress.Address2?.ToUpper();
                    m_DeliveryCity = BillingAddress.City.ToString().ToUpper();
                    m_DeliveryPostCode = BillingAddress.Postcode.ToString().ToUpper();
                }

                //Get Delivery Details
                DeliveryDetails Delivery;
                // A delivery row, when present, overwrites all five address fields, so the invoice
                // shows the delivery address instead of the billing one.
                Delivery = _context.DeliveryDetails.Include(x => x.DeliveryType).Where(x => x.CustomerId == CustomerID).FirstOrDefault();
                if (Delivery != null)
                {
                    m_DeliveryName = Delivery.FullName.ToString().ToUpper();
                    m_DeliveryAddress1 = Delivery.Address1.ToString().ToUpper();
                    m_DeliveryAddress2 = Delivery.Address2?.ToUpper();
                    m_DeliveryCity = Delivery.City.ToString().ToUpper();
                    m_DeliveryPostCode = Delivery.Postcode.ToString().ToUpper();

                    //Get Delivery Type
                    if (Delivery.DeliveryTypeId.ToString() != "")
                    {
                        if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                        string strDeliveryDesc = "";
                        // Known delivery type names are shortened for the invoice row, each
                        // keeping a trailing space. Any other name is printed in full. Matching is
                        // exact text, so a name that differs in any character falls to the
                        // default.
                        switch (Delivery.DeliveryType.DeliveryTypeName.ToString())
                        {
                            case "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)":
                                strDeliveryDesc = "1.00 PM Delivery ";
                                break;
                            case "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)":
                                strDeliveryDesc = "9.00 AM Delivery ";
                                break;
                            case "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)":
                                strDeliveryDesc = "1.00 PM Saturday Delivery ";
                                break;
                            case "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)":
                                strDeliveryDesc = "Overseas Delivery ";
                                break;
                            case "1st Class Recorded Post (Free of Charge)":
                                strDeliveryDesc = "1st Class Recorded Post ";
                                break;
                            default:
                                strDeliveryDesc = Delivery.DeliveryType.DeliveryTypeName.ToString();
                                break;
                        }

                        if (m_OrderDesc == "") { m_OrderDesc = strDeliveryDesc; } else { m_OrderDesc = m_OrderDesc + "," + strDeliveryDesc; }
                        // Price is formatted to two places before being parsed to decimal, and
                        // decimal keeps that scale. A Price of 15 therefore prints as £15.00 and
                        // 9.95 as £9.95.
                        if (m_OrderAmount == "") { m_OrderAmount = "£" + System.Convert.ToDecimal(Delivery.DeliveryType.Price.ToString("0.00")).ToString(); } else { m_OrderAmount = m_OrderAmount + ",£" + System.Convert.ToDecimal(Delivery.DeliveryType.Price.ToString("0.00")).ToString(); }
                    }
                }

                //Get Additional Information
                List<AdditionalInformation> AdditionalInformation;
                // Every additional-information row is checked, so two rows that both have
                // FaxRequired set add two fax lines.
                AdditionalInformation = _context.AdditionalInformation.Where(x => x.CustomerId == CustomerID).ToList();
                if (AdditionalInformation.Count() > 0)
                {
                    for (int i = 0; i <= AdditionalInformation.Count() - 1; i++)
                    {
                        // FaxRequired and EmailRequired each add their own one-quantity line at a
                        // fixed £4.95 written here, not read from the database.
                        if (System.Convert.ToBoolean(AdditionalInformation[i].FaxRequired))
                        {
                            if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                            if (m_OrderDesc == "") { m_OrderDesc = "Fax Required"; } else { m_OrderDesc = m_OrderDesc + ",Fax Required"; }
                            if (m_OrderAmount == "") { m_OrderAmount = "£4.95"; } else { m_OrderAmount = m_OrderAmount + ",£4.95"; }
                        }

                        if (System.Convert.ToBoolean(AdditionalInformation[i].EmailRequired))
                        {
                            if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                            if (m_OrderDesc == "") { m_OrderDesc = "Email Required"; } else { m_OrderDesc = m_OrderDesc + ",Email Required"; }
                            if (m_OrderAmount == "") { m_OrderAmount = "£4.95"; } else { m_OrderAmount = m_OrderAmount + ",£4.95"; }
                        }
                    }
                }

                //Get Extra Information
                List<ExtraDetails> ExtraDetails;
                // Every extra row can add one line at its item's price. Include loads ExtraItem
                // for the name and price.
                ExtraDetails = _context.ExtraDetails.Include(x => x.ExtraItem).Where(x => x.CustomerId == CustomerID).ToList();
                if (ExtraDetails.Count() > 0)
                {
                    for (int i = 0; i <= ExtraDetails.Count() - 1; i++)
                    {
                        // Extras whose item name is an empty string are left off the invoice.
                        if (ExtraDetails[i].ExtraItem.ExtraItemName != "")
                        {
                            if (m_OrderQty == "") { m_OrderQty = "1"; } else { m_OrderQty = m_OrderQty + ",1"; }
                            if (m_OrderDesc == "") { m_OrderDesc = ExtraDetails[i].ExtraItem.ExtraItemName.ToString(); } else { m_OrderDesc = m_OrderDesc + "," + ExtraDetails[i].ExtraItem.ExtraItemName.ToString(); }
                            if (m_OrderAmount == "") { m_OrderAmount = "£" + System.Convert.ToDecimal(ExtraDetails[i].ExtraItem.Price).ToString("0.00"); } else { m_OrderAmount = m_OrderAmount + ",£" + System.Convert.ToDecimal(ExtraDetails[i].ExtraItem.Price).ToString("0.00"); }
                        }
                    }
                }

                //Get invoice total amount
                CustomerMaster vInfo;
                // This second CustomerMaster read supplies the stored TotalCost and the e-mail
                // used in the file name. The stored total taken here is later replaced by the sum
                // GenerateInvoice computes.
                vInfo = _context.CustomerMaster.Include(x => x.Title).Where(x => x.CustomerId == CustomerID).FirstOrDefault();
                if (vInfo != null)
                {
                    if (vInfo.TotalCost != null)
                    {
                        m_OrderTotal = vInfo.TotalCost.ToString();
                        activeContext.invTotal = vInfo.TotalCost.ToString();
                    }
                    if (vInfo.Email != null)
                    {
                        EmailAddress = vInfo.Email.ToString();
                        activeContext.EmailAddress = vInfo.Email.ToString();
                    }
                }
            }

            // The remaining request fields are copied even when the customer id was not positive.
            // A null value leaves the field at its initial value.
            if (invoiceData.Reference != null)
            {
                m_Reference = invoiceData.Reference;
            }

            if (invoiceData.InvoiceNumber != null)
            {
                InvoiceNumber = invoiceData.InvoiceNumber;
                activeContext.InvoiceNumber = invoiceData.InvoiceNumber;
            }

            if (invoiceData.Type != null)
            {
                m_Type = invoiceData.Type.ToString();
            }

            if (invoiceData.Company != null)
            {
                m_Company = invoiceData.Company.ToString();
            }

            if (invoiceData.RedirectString != null)
            {
                // The customer id is appended as a query parameter. With RedirectString "Next" and
                // id 42 the target becomes "Next?CustomerID=42". With no positive id it ends in
                // "?CustomerID=0".
                m_RedirectPage = invoiceData.RedirectString.ToString() + "?CustomerID=" + CustomerID.ToString();
            }

            string invoiceContent;
            string itemsSummary = "";
            
            // The file name is the invoice number, an underscore, the e-mail and the configured
            // extension. GenerateInvoice must run before the summary below because it fills
            // ItemsQty, ItemsDesc, ItemsAmt, ItemsTotalQty and invTotal.
            invoiceContent = GenerateInvoice(InvoiceNumber + "_" + EmailAddress + _siteConfigurationSettings.Value.sFileExtension);
           
            // GenerateInvoice sets ItemsTotalQty to "0" or a summed count before returning, so
            // this branch runs whenever that call returns normally.
            if (activeContext.ItemsTotalQty != "")
            {
                char[] separators = { ',' };
                string[] arrItemsQty = activeContext.ItemsQty.Split(separators);
                string[] arrItemsDesc = activeContext.ItemsDesc.Split(separators);
                string[] arrItemsAmt = activeContext.ItemsAmt.Split(separators);
                // The context's CustomerID is assigned only in the positive-id branch above. A
                // request without a positive id therefore gets an empty summary.
                if (activeContext.CustomerID == null)
                {
                    itemsSummary = "";
                }
                else
                {
                    itemsSummary = "<strong>You have purchased " + activeContext.ItemsTotalQty + " item(s) </strong><br /> ";
                    // The summary pairs the three lists by index, one line per quantity entry. For
                    // example the first entries give "2 Item £25.00 <br />".
                    for (int i = 0; i < arrItemsQty.Length; i++)
                    {
                        itemsSummary = itemsSummary + arrItemsQty[i] + " " + arrItemsDesc[i] + " " + arrItemsAmt[i] + " <br /> ";
                    }
                    // invTotal here is the sum GenerateInvoice computed, not the stored TotalCost
                    // read earlier. It is shown with two decimal places.
                    itemsSummary = itemsSummary + "<strong> Total Amount Payable: £" + Convert.ToDecimal(activeContext.invTotal).ToString("0.00") + "</strong>";
                }
            }

            // The anonymous object is serialized to JSON for the client. It carries the HTML, the
            // shared context, the redirect target and the summary.
            return new { invoicecontent = invoiceContent, invoicedata = activeContext, RedirectPage = m_RedirectPage, str1 = itemsSummary };
        }

        /// <summary>
        /// Renders the invoice HTML from the instance fields that GetPageData filled. As side
        /// effects it records the item lists, item count and summed total on activeContext, and
        /// passes the total to UpdateData. It also writes the HTML to a file named from sfilename
        /// and inserts the invoice through InsertInvoice. It must run after the order lists,
        /// m_Type, m_Company, InvoiceNumber and CustomerID are set.
        /// </summary>
        private string GenerateInvoice(string sfilename)
        {
            string vInvoice;
            char[] separators = { ',' };
            string[] invlist;
            string Business_Name = "";
            string Business_Address1 = "";
            string Business_Address2 = "";
            string Business_Address3 = "";
            string Business_Address4 = "";
            string Business_Address5 = "";
            string Business_Address6 = "";
            string Business_Address7 = "";
            string Business_Address8 = "";
            string Business_Address9 = "";
            string TransInfo = "";
            string ThankYou = "";
            string HeadBox = "";
            string ItemBox = "";
            string ById = "";
            string TotalBox = "";
            string sDate = "";

            // The business name and contact lines are filled only when m_Company equals this one
            // value. The three street-address lines are set for any company.
            if (m_Company == "TortavexLtd") { Business_Name = "Example Payslip Services Ltd"; }
            Business_Address1 = "1 Example Street";
            Business_Address2 = "Exampletown";
            Business_Address3 = "AB1 2CD";
            Business_Address4 = "";
            Business_Address5 = "";
            Business_Address6 = "";
            Business_Address7 = "";
            if (m_Company == "TortavexLtd") { Business_Address6 = "Tel: 0000 000 0000"; }
            if (m_Company == "TortavexLtd") { Business_Address7 = "Fax: 0000 000 0001"; }
            if (m_Company == "TortavexLtd") { Business_Address8 = "E-mail: info@payslips.example"; }
            if (m_Company == "TortavexLtd") { Business_Address9 = "Web: www.payslips.example"; }
            TransInfo = "";
            // TransInfo picks the payment-statement line by payment type. Bank and any unlisted
            // type leave it empty, which also drops the site label added further down.
            switch (m_Type)
            {
                case "Invoice":
                    TransInfo = "This transaction will be on your debit/credit card <br />statement in the name of: ";
                    break;
                case "Additional":
                    TransInfo = "This transaction will be on your debit/credit card <br />statement in the name of: ";
                    break;
                case "Bank":
                    TransInfo = "";
                    break;
                case "Credit":
                    TransInfo = "This transaction will be on your debit/credit card <br />statement in the name of: ";
                    break;
                case "PayPal":
                    TransInfo = "This transaction will be in your PayPal account in the name of: ";
                    break;
                case "Google":
                    TransInfo = "This transaction will be in your Google Checkout account in the name of: ";
                    break;
            }

            ThankYou = "";
            // ThankYou is the text printed beside the total. Credit shows a refund label, while
            // Additional and unlisted types show nothing.
            switch (m_Type)
            {
                case "Invoice":
                    ThankYou = "Paid with Thanks";
                    break;
                case "Bank":
                    ThankYou = "Paid with Thanks";
                    break;
                case "Google":
                    ThankYou = "Paid with Thanks";
                    break;
                case "PayPal":
                    ThankYou = "Paid with Thanks";
                    break;
                case "Credit":
                    ThankYou = "Refund Amount";
                    break;
            }

            HeadBox = "";
            ItemBox = "Order";
            // Every listed type titles the page Invoice, and ItemBox ends as Order in every case.
            // An unlisted type leaves the title empty.
            switch (m_Type)
            {
                case "Invoice":
                    HeadBox = "Invoice";
                    ItemBox = "Order";
                    break;
                case "Additional":
                    HeadBox = "Invoice";
                    break;
                case "Bank":
                    HeadBox = "Invoice";
                    ItemBox = "Order";
                    break;
                case "Credit":
                    HeadBox = "Invoice";
                    break;
                case "PayPal":
                    HeadBox = "Invoice";
                    ItemBox = "Order";
                    break;
                case "Google":
                    HeadBox = "Invoice";
                    ItemBox = "Order";
                    break;

            }
            // The printed date comes from the server's local clock in day-month-year order with
            // two-digit day and month.
            sDate = System.DateTime.Now.ToString("dd-MM-yyyy");
            vInvoice = "";
            string sContent = "<p>test to print invoice</p>";
            // The page is built by string concatenation in document order. Every visible block is
            // a div with an absolute pixel position, so moving a block means changing its top and
            // left values.
            vInvoice = vInvoice + "<HTML>";
            vInvoice = vInvoice + "	<HEAD>";
            vInvoice = vInvoice + "		<META NAME='Author' CONTENT='Example Payslip Services Ltd Invoice Template'>";
            vInvoice = vInvoice + "		<META HTTP-EQUIV='Content-Type' CONTENT='text/html; charset=UTF-8'>";
            vInvoice = vInvoice + "	</HEAD>";
            vInvoice = vInvoice + "	<BODY>";
            vInvoice = vInvoice + "		<style>   ";
            vInvoice = vInvoice + "           div {position:absolute; z-index:25}";
            vInvoice = vInvoice + "           a {text-decoration:none}";
            vInvoice = vInvoice + "           a img {border-style:none; border-width:0}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-0 {font-size:29pt;color:#000000;font-family:Trebuchet MS;font-weight:normal;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-1 {font-size:13pt;color:#000000;font-family:Arial;font-weight:normal;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-2 {font-size:12pt;color:#000000;font-family:Arial;font-weight:bold;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-3 {font-size:12pt;color:#000000;font-family:Arial;font-weight:normal;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-4 {font-size:16pt;color:#000000;font-family:Arial;font-weight:normal;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-5 {font-size:12pt;color:#000000;font-family:Arial;font-weight:bold;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-6 {font-size:10pt;color:#000000;font-family:Arial;font-weight:normal;}";
            vInvoice = vInvoice + "           .fchsltv13flvwg-7 {font-size:15pt;color:#000000;font-family:Arial;font-weight:normal;}";
            vInvoice = vInvoice + "           .adhsltv13flvwg-0 {background-color:#ffffff;layer-background-color:#ffffff;border-color:#000000;border-left-width:0;border-right-width:0;border-top-width:0;border-bottom-width:0;}";
            vInvoice = vInvoice + "           .adhsltv13flvwg-1 {border-color:#000000;border-left-width:0;border-right-width:0;border-top-width:0;border-bottom-width:0;}";
            vInvoice = vInvoice + "       </style>";
            vInvoice = vInvoice + "		<!-- Main Invoice Table -->";
            // These four boxes draw the frame. The first is the item table outline; the second is
            // the total box under its right end. The last two are one-pixel vertical rules at left
            // 626 and 150 that separate the amount and quantity columns from the descriptions.
            vInvoice = vInvoice + "		<div style='z-index:10;top:391px;left:62px;width:720px;height:301px;border-color:#000000;border-style:solid;border-width:1px;'><table width='720px' height='254px'>";
            vInvoice = vInvoice + "				<tr>";
            vInvoice = vInvoice + "					<td>&nbsp;</td>";
            vInvoice = vInvoice + "				</tr>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<!-- Invoice Total-->";
            vInvoice = vInvoice + "		<div style='z-index:10;top:691px;left:626px;width:156px;height:24px;border-color:#000000;border-style:solid;border-width:1px;background-color:#ffffff;layer-background-color:#ffffff;'><table width='156px' height='16px'>";
            vInvoice = vInvoice + "				<tr>";
            vInvoice = vInvoice + "					<td>&nbsp;</td>";
            vInvoice = vInvoice + "				</tr>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div style='z-index:30;top:391px;left:626px;border-color:#000000;border-style:solid;border-width:0px;border-left-width:1px;clip:rect(0px,1px,304px,0px);height:261px;'><table width='0px' height='300px'>";
            vInvoice = vInvoice + "				<tr>";
            vInvoice = vInvoice + "					<td>&nbsp;</td>";
            vInvoice = vInvoice + "				</tr>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div style='z-index:30;top:391px;left:150px;border-color:#000000;border-style:solid;border-width:0px;border-left-width:1px;clip:rect(0px,1px,304px,0px);height:261px;'><table width='0px' height='300px'>";
            vInvoice = vInvoice + "				<tr>";
            vInvoice = vInvoice + "					<td>&nbsp;</td>";
            vInvoice = vInvoice + "				</tr>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		";
            vInvoice = vInvoice + "		<div style='z-index:3;clip:rect(0px,594px,480px,0px);top:0px;left:0px;width:594px;height:480px;'></div>";
            vInvoice = vInvoice + "		";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-0' nowrap='true' style='z-index:25;top:2px;left:216px;width:312px;height:46px;'><table width='312px' border='0' cellpadding='0' cellspacing='0'>";
            // HeadBox is centred at the top of the page as the large title.
            vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-0'>" + HeadBox + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:400px;left:131px;width:490px;height:15px;'><table width='490px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-2'>Description</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:400px;left:630px;width:161px;height:15px;'><table width='161px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-2'>Amount</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:400px;left:76px;width:20px;height:15px;'><table width='20px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-2'>Quantity</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		";
            vInvoice = vInvoice + "		<div style='z-index:3;clip:rect(0px,594px,578px,0px);top:530px;left:20px;width:454px;height:478px;'></div>";
            vInvoice = vInvoice + "		<!-- Qty-->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:433px;left:72px;width:92px;height:213px;'><span class='fchsltv13flvwg-3'>";
            // Quantities are split with empty entries dropped. Each is printed on its own line and
            // added to ItemsTotalQty, which is reparsed as Int16 on each pass, so "2,1,1" gives 4.
            // A non-numeric entry makes Convert.ToInt16 throw.
            invlist = m_OrderQty.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            activeContext.ItemsQty = m_OrderQty;
            activeContext.ItemsTotalQty = "0";
            for (int i = 0; i < invlist.Length; i++)
            {
                vInvoice = vInvoice + invlist[i] + "<br />";
                activeContext.ItemsTotalQty = (Convert.ToInt16(activeContext.ItemsTotalQty) + Convert.ToInt16(invlist[i])).ToString();
            }
            vInvoice = vInvoice + "		</span></div>";
            vInvoice = vInvoice + "		<!-- Item-->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:433px;left:178px;width:484px;height:213px;'><span class='fchsltv13flvwg-3'>";
            // Descriptions are split without dropping empty entries, so an empty entry still
            // prints a blank line in this column.
            invlist = m_OrderDesc.Split(separators);
            activeContext.ItemsDesc = m_OrderDesc;
            for (int i = 0; i < invlist.Length; i++)
            {
                vInvoice = vInvoice + invlist[i] + "<br />";
            }
            vInvoice = vInvoice + "		</span></div>";
            vInvoice = vInvoice + "		<!-- Cost-->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:433px;left:645px;width:73px;height:213px;text-align:right;'><span align='right' class='fchsltv13flvwg-3'>";
            // Amounts are printed as given and summed as doubles after removing the pound sign,
            // parsed in the current culture. For example "£25.00,£15.00,£5.50" sums to 45.5, is
            // stored as "45.5" and is shown as £45.50 below.
            invlist = m_OrderAmount.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            activeContext.ItemsAmt = m_OrderAmount;
            double total = 0;
            for (int i = 0; i < invlist.Length; i++)
            {
                vInvoice = vInvoice + invlist[i] + "<br />";
                total = total + Convert.ToDouble(invlist[i].Replace("£", ""));
            }
            m_OrderTotal = total.ToString();
            activeContext.invTotal = m_OrderTotal;

            // The three text pieces name the customer's row, a TotalCost assignment with the new
            // total, and the CustomerMaster table. The stored total therefore follows the lines
            // just summed.
            _orderPayslipsDataProvider.UpdateData(" CustomerID = " + CustomerID, " TotalCost = " + activeContext.invTotal, " CustomerMaster ");
            vInvoice = vInvoice + "		</span></div>";
            vInvoice = vInvoice + "		<!-- Total Cost-->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:693px;left:663px;width:140px;height:15px;'><table width='140px' border='0' cellpadding='0' cellspacing='0'>";
            // Convert.ToDecimal re-reads the summed total so it prints with exactly two decimal
            // places.
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-2'>Total £" + Convert.ToDecimal(m_OrderTotal).ToString("0.00") + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:693px;left:450px;width:171px;height:15px;'><table width='171px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-5'>" + ThankYou + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<!-- Card Transaction Info-->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-0' nowrap='true' style='z-index:25;top:736px;left:62px;width:720px;height:25px;'><table width='720px' border='0' cellpadding='0' cellspacing='0'>";
            // When a statement line exists, a bold site label follows it. Otherwise the cell holds
            // only an empty span.
            if (TransInfo != "")
            {
                vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-1'>" + TransInfo + "</span><span class='fchsltv13flvwg-2'>www.payslips.example</span></td>";
            }
            else
            {
                vInvoice = vInvoice + "				<td align='center'><span class='fchsltv13flvwg-1'>" + TransInfo + "</span><span class='fchsltv13flvwg-7'></span></td>";
            }
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='574px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-4'> </span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<!-- Business Information-->";
            // The company header and contact lines sit at fixed rows on the right. Empty values
            // still produce their table rows, so the block keeps the same height.
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:90px;left:530px;width:322px;height:23px;'><span class='fchsltv13flvwg-4'>" + Business_Name + "</span></div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:110px;left:530px;width:289px;height:166px;'><table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address1 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address2 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address3 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address4 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>&nbsp;</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address6 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address7 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address8 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "			<table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-3'>" + Business_Address9 + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:352px;left:530px;width:289px;height:24px;'><table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            // The invoice number is HTML-encoded before it is inserted after the ItemBox label.
            vInvoice = vInvoice + "				<td align='left'><span class='fchsltv13flvwg-1'><b>" + ItemBox + " No: " + System.Net.WebUtility.HtmlEncode(InvoiceNumber) + "</b></span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:320px;left:530px;width:289px;height:27px;'><table width='289px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "		<td align='left'><span class='fchsltv13flvwg-3'> Date: " + sDate + "</span></td>";
            vInvoice = vInvoice + "			</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "		<!-- Delivery Address -->";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:177px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryName + "</span></div>";
            vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:194px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryAddress1 + "</span></div>";
            // With a second address line, city and postcode sit one 17-pixel row lower. Without it
            // they move up, and the last row is written empty so the block keeps five rows.
            if (!string.IsNullOrEmpty(m_DeliveryAddress2))
            {
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:211px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryAddress2 + "</span></div>";
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:228px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryCity + "</span></div>";
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:245px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryPostCode + "</span></div>";
            }
            else
            {
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:211px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryCity + "</span></div>";
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:228px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + m_DeliveryPostCode + "</span></div>";
                vInvoice = vInvoice + "		<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:245px;left:62px;width:248px;height:15px;'><span class='fchsltv13flvwg-3'><br /><br /><br />" + "" + "</span></div>";
            }
            vInvoice = vInvoice + "		";
            vInvoice = vInvoice + "		<!-- Dashed Line -->";
            // A dotted rule separates the invoice from the fixed disclaimer text beneath it.
            vInvoice = vInvoice + "		<div style='z-index:30;top:785px;left:62px;border-color:#000000;border-style:dotted;border-width:0px;border-top-width:1px;width:670px;'></div>";
            vInvoice = vInvoice + "		<!-- Disclaimer-->";
            vInvoice = vInvoice + "				<div class='adhsltv13flvwg-1' nowrap='true' style='z-index:25;top:813px;left:258px;width:300px;height:20px;'><table width='300px' border='0' cellpadding='0' cellspacing='0'>";
            vInvoice = vInvoice + "						<td align='left'><span class='fchsltv13flvwg-5'>Supply of Replacement Payslips/P60</span></td>";
            vInvoice = vInvoice + "					</table>";
            vInvoice = vInvoice + "				</div>";
            vInvoice = vInvoice + "				<div class='adhsltv13flvwg-1' style='z-index:25;top:849px;left:62px;width:660;height:164;'>";
            vInvoice = vInvoice + "		          <table border='0' cellpadding='0' cellspacing='0' style='border-collapse: collapse'>";
            vInvoice = vInvoice + "						<tr>";
            vInvoice = vInvoice + "							<td align='justify'><span class='fchsltv13flvwg-6'>";
            vInvoice = vInvoice + "								The documents we have been asked to produce at your request, are based on the information that you the Client have ";
            vInvoice = vInvoice + "								supplied, In  order for the replacement payslips or P60 to be generated.  Please remember that it is an offence to supply ";
            vInvoice = vInvoice + "								false information relating  to your employment or salary.  The information that was provided will be deemed to be accurate ";
            vInvoice = vInvoice + "								and correct as supplied by the  client.  We are not responsible for any false information.  All information provided is accepted ";
            vInvoice = vInvoice + "								as being declared and confirmed by  the client to be a true and accurate representation of their pay details.  The document ";
            vInvoice = vInvoice + "								produced are to be used for legal purposes  only and are not be used for any fraudulent purposes or for financial gain.  The ";
            vInvoice = vInvoice + "								documentation produced is confidential between the  applicant and us and is not passed on to any third parties.  Client's name ";
            vInvoice = vInvoice + "								and addresses are also kept confidential and not passed  to any third parties.";
            vInvoice = vInvoice + "								</span></td>";
            vInvoice = vInvoice + "						</tr>";
            vInvoice = vInvoice + "					</table>";
            vInvoice = vInvoice + "		</div>";
            vInvoice = vInvoice + "	</BODY>";
            vInvoice = vInvoice + "</HTML>";

            // The invoice file that Success attaches to its mails.
            sFolder = Path.Combine(_env.WebRootPath, _siteConfigurationSettings.Value.FolderName);
            // Path.GetFileName keeps only the last part of sfilename, so the file lands directly
            // in sFolder. File.CreateText replaces any existing file of that name, and disposing
            // the writer at the end of the block flushes the text.
            using (oWriter = System.IO.File.CreateText(sFolder + "\\" + Path.GetFileName(sfilename)))
            {
                oWriter.Write(vInvoice);
            }

            // Inserts the invoice row. The first three strings give the table, the column list and
            // the parameter names. They are followed by the customer id, the full HTML, sContent,
            // the invoice number and the current time.
            _orderPayslipsDataProvider.InsertInvoice(" InvoiceMaster ", " CustomerID, Invoice, InvoiceNumber, InvoiceDate, InvoiceToPrint ", " @CustomerID, @Invoice, @InvoiceNumber, @InvoiceDate, @InvoiceToPrint ", CustomerID.ToString(), vInvoice, sContent, InvoiceNumber, DateTime.Now);

            // The same HTML goes back to GetPageData, which returns it as invoicecontent.
            return vInvoice;
        }




}

}
