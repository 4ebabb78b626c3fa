/*
 * Handles an order submission posted to api/SubmitOrder/submitorderdata. SubmitOrderData loads the
 * customer's address, picks a document type and a redirect target from the payment method code,
 * and calls SendData for any of six known codes. SendData reads the customer's stored rows
 * (personal, employment, P45, payslip, P60, extras, delivery, card, additional information) and
 * builds a plain-text order summary, a customer message and a subject line. Depending on the
 * method, it writes the summary to a confirmation file, passes that file's path to the data
 * provider for the invoice row, and builds mail messages. The two methods share state through
 * instance fields, and results go back through the request model's activeContext and redirectUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Models.Entities;
using TortaVex.Web.Models;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using System.Net.Mail;
using MimeKit;
using Microsoft.Extensions.Options;
using TortaVex.Web.Helpers;

namespace TortaVex.Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SubmitOrderController : ControllerBase
    {
        /// <summary>
        /// Per-request working state shared between SubmitOrderData and SendData. ASP.NET Core
        /// normally creates a new controller for each request, so these start fresh on every call.
        /// </summary>
        public string sName;
        public string sAddress1;
        public string sAddress2;
        public string sCity;
        public string sPostCode;
        public string sDocumentType;
        public string invDesc;
        /// <summary>
        /// Holds the raw CustomerID string from the request. Every query converts it with
        /// Convert.ToInt32, so a non-numeric value makes the lookups fail.
        /// </summary>
        string strCustomerID;
        public string TotalCost;
        /// <summary>
        /// Starts empty so the first item family found (payslips, P60 or P45) becomes the label
        /// without a leading "/". Later families are appended after a slash.
        /// </summary>
        public string sPayType = "";
        /// <summary>
        /// Starts with a tab and the "Payment Type: " caption. SendData appends the customer's
        /// feedback text and then a per-method label, so the first line of each confirmation reads,
        /// for example, "\tPayment Type: &lt;feedback&gt;\t Card Order".
        /// </summary>
        public string sFeedbackInfo = "	Payment Type: ";
        /// <summary>
        /// FolderName, sFileExtension and sInvoiceOutput are filled from configuration at the start
        /// of SubmitOrderData. SendData uses the first two to find the invoice attachment, so it
        /// depends on that call order.
        /// </summary>
        public string FolderName = "";
        public string sFileExtension = "";
        public string sInvoiceOutput = "";
        /// <summary>
        /// Set inside SendData from the customer row. It is part of every confirmation file name
        /// and is checked before the customer message is built.
        /// </summary>
        public string strEmail;
        /// <summary>
        /// Captured from the first employer row and printed only under the P45 section. It stays
        /// null, and prints as nothing, when the customer has no employer row.
        /// </summary>
        public string strEndDate;
        private readonly Renberel_TortavexContext _context;
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;

        /// <summary>
        /// Read through .Value for folder names, the file extension, mail addresses and the success
        /// page location.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings;
        private IWebHostEnvironment _env;
        private readonly IEmailSender _emailSender;

        /// <summary>
        /// All dependencies arrive through dependency injection. The context runs the LINQ lookups,
        /// and the payslips data provider receives the invoice-row updates built as SQL text
        /// fragments.
        /// </summary>
        public SubmitOrderController(IOptions<SiteConfigurationSettings> siteConfigurationSettings, Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider, IWebHostEnvironment env, IEmailSender emailSender)
        {
            _siteConfigurationSettings = siteConfigurationSettings;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
            _env = env;
            _emailSender = emailSender;
        }
        /// <summary>
        /// Returns 200 OK for every request that gets through the lookups. An unknown or empty
        /// payment method does no work beyond the lookups and just echoes the context back.
        /// </summary>
        [HttpPost("submitorderdata")]
        public ActionResult<object> SubmitOrderData(SubmitOrderDataRequestModel submitOrderDataRequestModel)
        {
            // These settings are read with ToString, so a missing setting throws here before any
            // database work is done.
            FolderName = _siteConfigurationSettings.Value.FolderName.ToString();
            sFileExtension = _siteConfigurationSettings.Value.sFileExtension.ToString();
            sInvoiceOutput = _siteConfigurationSettings.Value.sInvoiceOutput.ToString();
            var oResultsModel = new SubmitOrderDataResponseModel();

            strCustomerID = submitOrderDataRequestModel.CustomerID;
            // Copies the ID into activeContext so that the GOOGLE branch of SendData, which reads
            // activeContext.CustomerID, sees the same value as the other branches.
            submitOrderDataRequestModel.activeContext.CustomerID = strCustomerID;
            CustomerMaster customermasterResults;
            // SingleOrDefault returns null when there is no row and throws when more than one
            // customer row shares the ID.
            customermasterResults = _context.CustomerMaster.Where(x => x.CustomerId == Convert.ToInt32(strCustomerID)).SingleOrDefault();
            if (customermasterResults != null)
            {
                if (customermasterResults.CustomerId > 0)
                {
                    sName = customermasterResults.Forename + " " + customermasterResults.Surname;

                    // The customer's own address is used only when both Address1 and Postcode are
                    // present. Otherwise the address fields keep whatever they held before.
                    if ((!string.IsNullOrEmpty(customermasterResults.Address1)) && (!string.IsNullOrEmpty(customermasterResults.Postcode)))
                    {
                        sAddress1 = customermasterResults.Address1.ToString();
                        sAddress2 = customermasterResults.Address2;
                        sCity = customermasterResults.City.ToString();
                        sPostCode = customermasterResults.Postcode.ToString();
                    }
                }
            }
            DeliveryDetails delResults;
            // The delivery address is read after the customer address, so a complete delivery
            // address (Address1 and Postcode both set) replaces it. As with the customer lookup,
            // more than one delivery row makes SingleOrDefault throw.
            delResults = _context.DeliveryDetails.Where(x => x.CustomerId == Convert.ToInt32(strCustomerID)).SingleOrDefault();
            if (delResults != null)
            {
                if (delResults.DeliveryDetailsId > 0)
                {
                    if ((!string.IsNullOrEmpty(delResults.Address1)) && (!string.IsNullOrEmpty(delResults.Postcode)))
                    {
                        sAddress1 = delResults.Address1;
                        sAddress2 = delResults.Address2;
                        sCity = delResults.City;
                        sPostCode = delResults.Postcode;
                    }
                }
            }
            // Maps the payment method to a document-type label: CARD and TELEPHONE ONLINE give
            // "Invoice", BANK and TELEPHONE BANK give "Bank", and PPAL and GOOGLE get their own
            // labels. Comparisons are exact and case-sensitive, and an unmatched code leaves the
            // field null.
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("CARD")))
            {
                sDocumentType = "Invoice";
            }
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("TELEPHONE ONLINE")))
            {
                sDocumentType = "Invoice";
            }
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("TELEPHONE BANK")))
            {
                sDocumentType = "Bank";
            }
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("PPAL")))
            {
                sDocumentType = "PayPal";
            }
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("GOOGLE")))
            {
                sDocumentType = "Google";
            }
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod) && (submitOrderDataRequestModel.activeContext.PaymentMethod.Equals("BANK")))
            {
                sDocumentType = "Bank";
            }
            // Normalises a null method to an empty string so the switch below can run without a
            // null check. An empty method matches no case.
            string strPaymentMethod = "";
            if (!string.IsNullOrEmpty(submitOrderDataRequestModel.activeContext.PaymentMethod))
            {
                strPaymentMethod = submitOrderDataRequestModel.activeContext.PaymentMethod;
            }
            // Each known code runs SendData first, and some then set a default redirect page. CARD
            // and TELEPHONE ONLINE set none here because SendData writes their success URL into
            // the request model.
            switch (strPaymentMethod)
            {
                case "PPAL":
                    SendData(strPaymentMethod,submitOrderDataRequestModel);
                    oResultsModel.redirectUrl = "PayByPaypal";
                    break;
                case "GOOGLE":
                    SendData(strPaymentMethod, submitOrderDataRequestModel);
                    oResultsModel.redirectUrl = "PayByGoogle";
                    break;
                case "BANK":
                    SendData(strPaymentMethod, submitOrderDataRequestModel);
                    oResultsModel.redirectUrl = "PayByBank";
                    break;
                case "CARD":
                    SendData(strPaymentMethod, submitOrderDataRequestModel);
                    break;
                case "TELEPHONE ONLINE":
                    SendData(strPaymentMethod, submitOrderDataRequestModel);
                    break;
                case "TELEPHONE BANK":
                    SendData(strPaymentMethod, submitOrderDataRequestModel);
                    oResultsModel.redirectUrl = "PayByBank";
                    break;

            }
            oResultsModel.activeContext = submitOrderDataRequestModel.activeContext;
            // A non-null redirectUrl on the request wins over the default chosen above. For CARD
            // and TELEPHONE ONLINE, SendData has just set it to the success page, so that page is
            // returned. Otherwise any value the client posted is returned unchanged.
            oResultsModel.redirectUrl = submitOrderDataRequestModel.redirectUrl ?? oResultsModel.redirectUrl;
            return Ok(oResultsModel);
        }
        /// <summary>
        /// Assembles the text in a fixed order: personal, employment, P45, payslips, P60, extras,
        /// delivery, items purchased, grand total, feedback and order date. Card-holder details go
        /// into a separate payment string so each output can include or omit them. Every section
        /// uses the first row of its query and is skipped when the query is empty.
        /// </summary>
        public void SendData(string strPaymentMethod, SubmitOrderDataRequestModel submitOrderDataRequestModel)
        {
            StreamWriter sw = null;
            // Default delivery wording. The delivery-type switch further down replaces it for the
            // guaranteed, Saturday and overseas options, and it appears only in the CARD and
            // TELEPHONE ONLINE customer messages.
            string payInfo = "through Royal Mail post \r\nwithin 1 to 3 day(s) ";
            string strSection = "";
            string strEmailNoSpecial = "";
            string strSectionPayment = "";
            string strName = "";
            string strOrderNo = "";
            string clientdob = "";

            InvoiceMaster invoicemasterResults;
            // Takes the first invoice row found for the customer. Its number becomes the "Order
            // No" header line, which is added only to the internal copy of the summary.
            invoicemasterResults = _context.InvoiceMaster.Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID)).FirstOrDefault();
            if (invoicemasterResults != null)
            {
                if (invoicemasterResults.InvoiceId > 0)
                {
                    strOrderNo = "	Order No: " + invoicemasterResults.InvoiceNumber.ToString() + "\r\n";
                }
            }
            P45details p45Results;
            // SingleOrDefault throws if the customer has more than one P45 row. The date of birth
            // is taken only from a row with a positive ID and a non-empty Dob.
            p45Results = _context.P45details.Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID)).SingleOrDefault();
            if (p45Results != null)
            {
                if (p45Results.P45detailsId > 0)
                {
                    if (!string.IsNullOrEmpty(p45Results.Dob))
                    {
                        clientdob = p45Results.Dob.ToString();
                    }
                }
            }

            List<CustomerMaster> results;
            // This is an inner join on TitleMaster, so a customer whose TitleId has no matching
            // title returns no rows. In that case the personal section is skipped, and strEmail
            // and TotalCost stay unset.
            results = (from c in _context.CustomerMaster
                        join t in _context.TitleMaster
                            on c.TitleId equals t.TitleId
                      where c.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID)
                        select c).ToList();
            if (results.Count > 0)
            {
                // "Order Taken By" is added to the header line, not to the personal section, so
                // the customer copy never shows it.
                if (!string.IsNullOrEmpty(results[0].OrderTakenBy)) {
                    strOrderNo = strOrderNo + "	Order Taken By: " + results[0].OrderTakenBy + "\r\n";
                }
                strName = results[0].Forename + " " + results[0].Surname;
                strSection = strSection + "-------------------Personal Details---------------------\r\n\r\n";
                // The null-conditional operator prints an empty title when Title is not loaded or
                // is null, leaving just the separating space.
                strSection = strSection + results[0].Title?.ToString() + " ";
                strSection = strSection + strName + "\r\n";
                strSection = strSection + results[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(results[0].Address2))
                {
                    strSection = strSection + results[0].Address2 + "\r\n";
                }
                strSection = strSection + results[0].City + "\r\n";
                strSection = strSection + results[0].Postcode + "\r\n";
                if (clientdob.ToString() != "")
                {
                    strSection = strSection + "DOB: " + clientdob.ToString() + "	";
                }
                strSection = strSection + "NI No: " + results[0].Ninumber + "	";
                strSection = strSection + "Tax Code: " + results[0].Taxcode + "	";
                strSection = strSection + "Phone: " + results[0].Phone + "\r\n";
                strSection = strSection + "Fax: " + results[0].Fax + "	";
                strSection = strSection + "Email: " + results[0].Email + "\r\n\r\n";
                strEmail = results[0].Email.ToString();
                // This stored TotalCost, not a sum of the item lines below, is what the Grand
                // Total line and the payment request for PPAL print.
                TotalCost = results[0].TotalCost.ToString();
            }
            List<EmployerMaster> employerResults;
            // Include loads the salary lookups, so SalaryAmountType and SalaryType can be read
            // from the first employer row without another query.
            employerResults = _context.EmployerMaster
                        .Include(x => x.SalaryAmountType)
                        .Include(x => x.SalaryType)
                        .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                        .ToList();
            if (employerResults.Count > 0)
            {
                strSection = strSection + "\r\n-------------------Employment Details---------------------\r\n\r\n";
                strSection = strSection + "Name: " + employerResults[0].EmployerName + "\r\n";
                if (!string.IsNullOrEmpty(employerResults[0].EmployerAddress))
                {
                    strSection = strSection + "Address: " + employerResults[0].EmployerAddress + "\r\n";
                    strSection = strSection + employerResults[0].EmployerPostcode + "\r\n";
                }
                // Dates are printed day-first, as dd-MM-yyyy, for example 05-04-2021.
                strSection = strSection + "Job Started Before or On: " + Convert.ToDateTime(employerResults[0].StartDate).ToString("dd-MM-yyyy") + "\r\n";
                strEndDate = Convert.ToDateTime(employerResults[0].EndDate).ToString("dd-MM-yyyy");
                if (!string.IsNullOrEmpty(employerResults[0].AnnualSalary))
                {
                    // Strips any "£" already in the stored salary text so it is not doubled in the
                    // output.
                    strSection = strSection + "Annual Salary: " + employerResults[0].AnnualSalary.ToString().Replace("£", "") + " ";
                }
                if (!string.IsNullOrEmpty(employerResults[0].SalaryAmountType.SalaryAmountType))
                {
                    strSection = strSection + employerResults[0].SalaryAmountType.SalaryAmountType + " ";
                }
                if (!string.IsNullOrEmpty(employerResults[0].SalaryType.SalaryType))
                {
                    strSection = strSection + "Paid By: " + employerResults[0].SalaryType.SalaryType + "\r\n";
                }
            }
            List<P45details> p45EmployerResults;
            p45EmployerResults = _context.P45details
                       .Include(x => x.SalaryAmountType)
                       .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                       .ToList();
            if (p45EmployerResults.Count > 0)
            {
                // "Job Ended on" sits under the P45 heading block but takes its date from the
                // employer row captured above, so it prints blank when there is no employer row.
                strSection = strSection + "Job Ended on: " + strEndDate + " ";
                strSection = strSection + "\r\n-------------------P45 Details---------------------\r\n\r\n";
                strSection = strSection + "Annual Salary: " + p45EmployerResults[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection = strSection + p45EmployerResults[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection = strSection + "Tax Office Name: " + p45EmployerResults[0].TaxOfficeName + "\r\n";
                strSection = strSection + "Tax Office Ref No: " + p45EmployerResults[0].ReferrenceNumber + "\r\n";
            }
            List<PayslipDetails> payslipsResults;
            // The inner join with PayslipTypeMaster drops payslip rows whose type has no master
            // record, so the section can be missing even when payslip rows exist.
            payslipsResults = (from e in _context.PayslipDetails
                               join s in _context.PayslipTypeMaster
                               on e.PayslipTypeId equals s.PayslipTypeId
                               where e.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID)
                               select e).ToList();
            if (payslipsResults.Count > 0)
            {
                strSection = strSection + "\r\n-------------------Payslips Details---------------------\r\n\r\n";
                strSection = strSection + Convert.ToDateTime(payslipsResults[0].FromDate).ToString("dd-MM-yyyy") + " ";
                strSection = strSection + "To: " + Convert.ToDateTime(payslipsResults[0].ToDate).ToString("dd-MM-yyyy") + " ";
                // PayslipType is printed through ToString with a null-conditional, giving an empty
                // value when the navigation is not loaded.
                strSection = strSection + payslipsResults[0].PayslipType?.ToString() + " ";
            }
            List<P60details> p60EmployerResults;
            p60EmployerResults = _context.P60details
                          .Include(x => x.SalaryAmountType)
                          .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                          .ToList();
            if (p60EmployerResults.Count > 0)
            {
                strSection = strSection + "\r\n-------------------P60 Details---------------------\r\n\r\n";
                strSection = strSection + "Annual Salary: " + p60EmployerResults[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection = strSection + p60EmployerResults[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection = strSection + "Tax Office Name: " + p60EmployerResults[0].TaxOfficeName + " \r\n";
                strSection = strSection + "Tax Office Ref No: " + p60EmployerResults[0].ReferrenceNumber + "\r\n";
                strSection = strSection + "Tax Year: " + p60EmployerResults[0].TaxYear?.ToString() + "\r\n";
            }
            List<ExtraDetails> ExtrasResults;
            // The extras are listed here with their free-text Description. The same rows appear
            // again under Items Purchased with their item names and prices.
            ExtrasResults = (from e in _context.ExtraDetails
                             join s in _context.ExtraItemMaster
                             on e.ExtraItemId equals s.ExtraItemId
                             where e.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID)
                             select e).ToList();
            if (ExtrasResults.Count > 0)
            {
                strSection = strSection + "\r\n-------------------Extras---------------------\r\n";
                for (int i = 0; i <= ExtrasResults.Count - 1; i++)
                {
                    strSection = strSection + "Extras Details: 	" + ExtrasResults[i].Description + "\r\n";
                }
            }
            List<DeliveryDetails> deliveryResults;
            deliveryResults = _context.DeliveryDetails
                       .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                       .ToList();
            if (deliveryResults.Count > 0)
            {
                // The delivery section appears only when a recipient FullName is set. An address
                // without a name is not printed.
                if (!string.IsNullOrEmpty(deliveryResults[0].FullName))
                {
                    strSection = strSection + "\r\n-------------------Delivery Details---------------------\r\n\r\n";
                    strSection = strSection + deliveryResults[0].FullName + "\r\n";
                    strSection = strSection + deliveryResults[0].Address1 + "\r\n";
                    if (!string.IsNullOrEmpty(deliveryResults[0].Address2))
                    {
                        strSection = strSection + deliveryResults[0].Address2 + "\r\n";
                    }
                    strSection = strSection + deliveryResults[0].City + "\r\n";
                    strSection = strSection + deliveryResults[0].Postcode + "\r\n";
                }
            }
            List<CardDetails> cardResults;
            cardResults = _context.CardDetails
                       .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                       .ToList();
            // Card-holder data goes into strSectionPayment and not into strSection. Only some
            // outputs include it: the CARD, TELEPHONE ONLINE, BANK and TELEPHONE BANK confirmation
            // files, and the internal mail for CARD and TELEPHONE ONLINE.
            if (cardResults.Count > 0)
            {
                strSectionPayment = "";
                strSectionPayment = "\r\n-------------------Card Holder Details---------------------\r\n\r\n";
                // The transaction reference comes from the request's activeContext, not from the
                // database.
                strSectionPayment = strSectionPayment + "Card Transaction Reference No: " + submitOrderDataRequestModel.activeContext.sReference + "\r\n";
                strSectionPayment = strSectionPayment + "Name: " + cardResults[0].FullName + "\r\n";
                strSectionPayment = strSectionPayment + "Address: " + cardResults[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(cardResults[0].Address2))
                {
                    strSectionPayment = strSectionPayment + cardResults[0].Address2 + "\r\n";
                }
                strSectionPayment = strSectionPayment + cardResults[0].City + "\r\n";
                strSectionPayment = strSectionPayment + cardResults[0].Postcode + "\r\n";

                strSectionPayment = strSectionPayment + "Card Number: " + cardResults[0].CardNumber + "	";
                strSectionPayment = strSectionPayment + "Security Code: " + cardResults[0].SecurityCode + "\r\n";
                strSectionPayment = strSectionPayment + "Expiry Date: " + cardResults[0].ExpiryMonth.ToString() + "/ " + cardResults[0].ExpiryYear.ToString() + "	";
                strSectionPayment = strSectionPayment + "Issue No: " + cardResults[0].IssueNumber.ToString() + "	";
                strSectionPayment = strSectionPayment + "Issue Date: " + cardResults[0].IssueMonth.ToString() + "/ " + cardResults[0].IssueYear.ToString() + "\r\n\r\n";
            }
            // The Items Purchased header is always written, even when no item rows follow.
            strSection = strSection + "\r\n-------------------Items Purchased---------------------\r\n";
            List<PayslipDetails> payslipResults;
            payslipResults = _context.PayslipDetails.Include(x => x.PayslipItemType)
                         .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                         .ToList();
            if (payslipResults.Count > 0)
            {
                string amount = "";
                // Prices by quantity. Above 3, each extra copy adds AdditionalCost to the base
                // Price: with Price 30 and AdditionalCost 8, quantity 5 gives (5-3)*8+30 = 46.00.
                // Quantity 2 gives Price-5 (25.00), quantity 1 gives Price-10 (20.00), and 3 or
                // anything else gives Price.
                if (Convert.ToInt16(payslipResults[0].Quantity) > 3)
                {
                    amount = ((Convert.ToDouble(payslipResults[0].Quantity) - 3) * Convert.ToDouble(payslipResults[0].PayslipItemType.AdditionalCost) + Convert.ToDouble(payslipResults[0].PayslipItemType.Price)).ToString();
                }
                else if (Convert.ToInt16(payslipResults[0].Quantity) == 2)
                {
                    amount = (Convert.ToDouble(payslipResults[0].PayslipItemType.Price) - 5).ToString();
                }
                else if (Convert.ToInt16(payslipResults[0].Quantity) == 1)
                {
                    amount = (Convert.ToDouble(payslipResults[0].PayslipItemType.Price) - 10).ToString();
                }
                else
                {
                    amount = Convert.ToDouble(payslipResults[0].PayslipItemType.Price).ToString();
                }
                // Round-trips the computed double through decimal so the line always shows two
                // decimal places, for example "46" becomes "46.00".
                amount = Convert.ToDecimal(amount).ToString("0.00");
                strSection = strSection + " " + payslipResults[0].Quantity.ToString() + "  " + payslipResults[0].PayslipItemType.PayslipItemType.ToString() + "  £" + amount + " \r\n";
                sPayType = "Payslips";
            }
            List<P60details> p60Results;
            p60Results = _context.P60details.Include(x => x.P60item)
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            if (p60Results.Count > 0)
            {
                strSection = strSection + " 1 " + p60Results[0].P60item.P60itemName.ToString() + "  £" + Convert.ToDecimal(p60Results[0].P60item.Price).ToString("0.00") + " \r\n";

                // Builds the item-family label. Payslips plus P60 gives "Payslips/P60", and P60
                // alone gives "P60".
                if (sPayType.Length == 0)
                {
                    sPayType = "P60";
                }
                else
                {
                    sPayType = sPayType + "/P60";
                }
            }
            List<P45details> p45Results2;
            p45Results2 = _context.P45details.Include(x => x.P45item)
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            if (p45Results2.Count > 0)
            {
                strSection = strSection + " 1 " + p45Results2[0].P45item.P45itemName.ToString() + "  £" + Convert.ToDecimal(p45Results2[0].P45item.Price).ToString("0.00") + " \r\n";

                // P45 is named in the label only when nothing came before it. With payslips or P60
                // also present, the P45 line is still listed but the label does not change.
                if (sPayType.Length == 0)
                {
                    sPayType = "P45";
                }
            }
            List<DeliveryDetails> deliveryResults2;
            deliveryResults2 = _context.DeliveryDetails.Include(x => x.DeliveryType)
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            if (deliveryResults2.Count > 0)
            {
                string deliveryTime = "";
                // Maps the known delivery-type names, matched on their exact full text, to short
                // labels and delivery wording. Any other name is printed in full with the default
                // wording. The "1st Class" option keeps the default wording.
                if (!string.IsNullOrEmpty(deliveryResults2[0].DeliveryType.DeliveryTypeName))
                {
                    switch (deliveryResults2[0].DeliveryType.DeliveryTypeName.ToString())
                    {
                        case "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)":
                            deliveryTime = "1.00 PM Delivery ";
                            payInfo = "through Royal Mail post \r\non next working day before 1 PM";
                            break;
                        case "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)":
                            deliveryTime = "9.00 AM Delivery ";
                            payInfo = "through Royal Mail post \r\non next working day before 9 AM";
                            break;
                        case "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)":
                            deliveryTime = "1.00 PM Saturday Delivery ";
                            payInfo = "through Royal Mail post \r\non next saturday before 1 PM";
                            break;
                        case "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)":
                            deliveryTime = "Overseas Delivery ";
                            payInfo = "through Royal Mail post \r\nwithin 3 to 7 days";
                            break;
                        case "1st Class Recorded Post (Free of Charge)":
                            deliveryTime = "1st Class Recorded Post ";
                            break;
                        default:
                            deliveryTime = deliveryResults2[0].DeliveryType.DeliveryTypeName.ToString();
                            break;
                    }
                    strSection = strSection + " 1 " + deliveryTime + "  £" + Convert.ToDecimal(deliveryResults2[0].DeliveryType.Price).ToString("0.00") + " \r\n";
                }
            }
            List<ExtraDetails> extraResults2;
            extraResults2 = _context.ExtraDetails.Include(x => x.ExtraItem)
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            if (extraResults2.Count > 0)
            {
                for (int i = 0; i <= extraResults2.Count - 1; i++)
                {
                    // Extras whose item has no name are left off the priced list.
                    if (extraResults2[i].ExtraItem.ExtraItemName != null)
                    {
                        strSection = strSection + " 1 " + extraResults2[i].ExtraItem.ExtraItemName.ToString() + "  £" + Convert.ToDecimal(extraResults2[i].ExtraItem.Price).ToString("0.00") + " \r\n";
                    }
                }
            }
            List<AdditionalInformation> infoResults;
            infoResults = _context.AdditionalInformation
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            if (infoResults.Count > 0)
            {
                // Fax and email options are listed at a fixed 4.95 each, taken from the flags on
                // the first additional-information row. These lines do not change the grand total.
                if (Convert.ToBoolean(infoResults[0].FaxRequired))
                {
                    strSection = strSection + " 1 Fax Required  £4.95 \r\n";
                }
                if (Convert.ToBoolean(infoResults[0].EmailRequired))
                {
                    strSection = strSection + " 1 Email Required  £4.95 \r\n";
                }
            }
            strSection = strSection + "\r\n";
            // Convert.ToDecimal turns a null TotalCost into 0, so an order without a customer row
            // prints "Grand Total= £0.00" instead of failing.
            strSection = strSection + "Grand Total= £" + Convert.ToDecimal(TotalCost).ToString("0.00") + "\r\n";
            List<AdditionalInformation> info2Results;
            // Re-reads the additional-information rows for the feedback text. The Feedback section
            // header is always written, even when there is no feedback.
            info2Results = _context.AdditionalInformation
                      .Where(x => x.CustomerId == Convert.ToInt32(submitOrderDataRequestModel.CustomerID))
                      .ToList();
            strSection = strSection + "\r\n-------------------Additional Information/Feedback---------------------\r\n";
            if (info2Results.Count > 0)
            {
                if (info2Results[0].Description.ToString().Length != 0)
                {

                    strSection = strSection + "Feedback: " + info2Results[0].Description + "\r\n";
                    // The feedback is also appended to sFeedbackInfo, which leads every
                    // confirmation file and internal mail.
                    sFeedbackInfo = sFeedbackInfo + info2Results[0].Description + "	";
                }
            }
            // Uses the server's local clock for the order date and time.
            strSection = strSection + "Order Date: " + DateTime.Now.ToString("dd-MM-yyyy") + "      " + DateTime.Now.ToString("HH:mm:ss") + "\r\n";
            // The order number is appended to sPayType, so it becomes the mail subject. Each later
            // use strips the " Order No: ..." suffix again and turns "/" into " and ", so
            // "Payslips/P60 Order No: 123" reads "Payslips and P60".
            sPayType = sPayType + " Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber;
            // Only PPAL, GOOGLE, CARD and TELEPHONE ONLINE get a greeting text. For BANK and
            // TELEPHONE BANK the customer text is just the order summary.
            switch (strPaymentMethod)
            {
                case "PPAL":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering the following " + sPayType.Replace(" Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + "\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber + "\r\n\r\n";
                    // The PPAL message quotes the stored TotalCost as the amount to pay, while the
                    // GOOGLE message below quotes activeContext.invTotal from the request.
                    strEmailNoSpecial = strEmailNoSpecial + "Your order will only be posted once the payment is confirmed by PayPal, if you have not made the payment as yet, please do so by logging into your PayPal account, and send a payment of: " + TotalCost + ", to: info@payslip-orders.example ";
                    strEmailNoSpecial = strEmailNoSpecial + "\r\nThanks again for placing your order with us.\r\nwww.payslip-orders.example \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "\r\n";
                    sFeedbackInfo = sFeedbackInfo + " Paypal Order";
                    break;
                case "GOOGLE":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering the following " + sPayType.Replace(" Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + "\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Your order will only be posted once the payment is confirmed by Google Checkout, if you have not made the payment as yet, please do so by logging into your Google account, and send a payment of: " + submitOrderDataRequestModel.activeContext.invTotal + ", to: info@payments.example ";
                    strEmailNoSpecial = strEmailNoSpecial + "\r\nThanks again for placing your order with us.\r\nwww.payslip-orders.example \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "\r\n";
                    sFeedbackInfo = sFeedbackInfo + " Google Order";
                    break;
                case "CARD":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering your " + sPayType.Replace(" Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + " from us, \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "You will receive your order  " + payInfo + ", \r\n\r\n";

                    strEmailNoSpecial = strEmailNoSpecial + "This transaction will be on your debit/credit card statement \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "in the name of: www.payslip-orders.example\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber + "\r\nWe can be contact by email: info@payslip-orders.example \r\nor call us on: 0845 000 0000, \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thanks again for placing your order with us.\r\nwww.payslip-orders.example \r\n";
                    sFeedbackInfo = sFeedbackInfo + " Card Order";
                    break;
                case "TELEPHONE ONLINE":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering your " + sPayType.Replace(" Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + " from us, \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "You will receive your order  " + payInfo + ", \r\n\r\n";

                    strEmailNoSpecial = strEmailNoSpecial + "This transaction will be on your debit/credit card statement \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "in the name of: www.payslip-orders.example\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber + "\r\nWe can be contact by email: info@payslip-orders.example \r\nor call us on: 0845 000 0000, \r\n\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thanks again for placing your order with us.\r\nwww.payslip-orders.example \r\n";
                    sFeedbackInfo = sFeedbackInfo + " Telephone Online Order";
                    break;

            }
            // Sends the readable item label (without the order number) back to the caller through
            // activeContext.PayType.
            submitOrderDataRequestModel.activeContext.PayType = sPayType.Replace(" Order No: " + submitOrderDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ");
            // The customer text gets the summary before the order-number header is prepended on
            // the next line, so only the internal file and mail carry the "Order No" and "Order
            // Taken By" lines.
            strEmailNoSpecial = strEmailNoSpecial + "\r\n" + strSection;
            strSection = strOrderNo + strSection;
            // PPAL only writes a file and updates the invoice row (the else branch). Every other
            // method writes its file, updates the invoice row and builds the mail messages.
            if (!strPaymentMethod.Equals("PPAL"))
            {
                if (strPaymentMethod.Equals("CARD"))
                {
                    // The file is named "<InvoiceNumber>_<email>.txt" under a per-method folder in
                    // the content root. Path.GetFileName keeps only the part after the last
                    // directory separator, and File.CreateText overwrites an existing file of the
                    // same name.
                    string filePath = Path.Combine(_env.ContentRootPath, "_txtconfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                    // The stored path is passed as a column-assignment fragment. EscapeSqlLiteral
                    // doubles any single quote in the invoice number or email so the value stays
                    // inside the quoted literal.
                    string fileUrl = " Email = '_txtconfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                    string tableName = " InvoiceMaster ";
                    string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.CustomerID).ToString();
                    // The invoice row is updated before the file is created, so a failure while
                    // writing the file leaves the row pointing at a path that was never written.
                    _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                    using (sw = System.IO.File.CreateText(@filePath))
                    {
                        sw.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                    }
                }
                if (strPaymentMethod.Equals("TELEPHONE ONLINE"))
                {
                    string filePath = Path.Combine(_env.ContentRootPath, "_txtconfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                    string fileUrl = " Email = '_txtconfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                    string tableName = " InvoiceMaster ";
                    string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.CustomerID).ToString();
                    _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                    using (sw = System.IO.File.CreateText(@filePath))
                    {
                        sw.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                    }
                }
                if (strPaymentMethod.Equals("BANK"))
                {
                    string filePath = Path.Combine(_env.ContentRootPath, "_bankconfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                    string fileUrl = " Email = '_bankconfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                    string tableName = " InvoiceMaster ";
                    string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.CustomerID).ToString();
                    _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                    using (sw = System.IO.File.CreateText(@filePath))
                    {
                        sw.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                    }
                }
                if (strPaymentMethod.Equals("TELEPHONE BANK"))
                {
                    string filePath = Path.Combine(_env.ContentRootPath, "_bankconfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                    string fileUrl = " Email = '_bankconfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                    string tableName = " InvoiceMaster ";
                    string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.CustomerID).ToString();
                    _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                    using (sw = System.IO.File.CreateText(@filePath))
                    {
                        sw.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                    }
                }
                if (strPaymentMethod.Equals("GOOGLE"))
                {
                    string filePath = Path.Combine(_env.ContentRootPath, "_googleconfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                    string fileUrl = " Email = '_googleconfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                    string tableName = " InvoiceMaster ";
                    // This branch builds its condition from activeContext.CustomerID, which
                    // SubmitOrderData set equal to the request's CustomerID.
                    string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.activeContext.CustomerID).ToString();
                    _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                    using (sw = System.IO.File.CreateText(@filePath))
                    {
                        // GOOGLE and PPAL confirmation files leave out the card-holder section.
                        // The card and bank files include it.
                        sw.WriteLine(sFeedbackInfo + "\r\n" + strSection);
                    }
                }
                bool bMainEmailinvalid;
                bMainEmailinvalid = false;
                string strFromEmail;
                // The flag is false at this point, so the internal message is sent from the
                // configured sNoEmailAddress to the company address.
                if (!bMainEmailinvalid)
                {
                    strFromEmail = _siteConfigurationSettings.Value.sNoEmailAddress.ToString();
                }
                else
                {
                    strFromEmail = strEmail.ToString();
                }
                using MailMessage msgMail = new MailMessage(strFromEmail, _siteConfigurationSettings.Value.sCompanyEmailAddress.ToString());
                // The subject still carries the " Order No: ..." suffix, for example "Payslips/P60
                // Order No: 123".
                msgMail.Subject = sPayType;
                // Bank and GOOGLE orders leave the card-holder section out of the internal mail
                // body. CARD and TELEPHONE ONLINE include it.
                if (strPaymentMethod == "GOOGLE" || strPaymentMethod == "BANK" || strPaymentMethod == "TELEPHONE BANK")
                {
                    msgMail.Body = sFeedbackInfo + "\r\n" + strSection;
                }
                else
                {
                    msgMail.Body = sFeedbackInfo + "\r\n" + strSection + strSectionPayment;
                }
                if (strPaymentMethod == "CARD" || strPaymentMethod == "TELEPHONE ONLINE")
                {
                    // An invoice document is attached only if a file named
                    // "<InvoiceNumber>_<email><sFileExtension>" already exists in the configured
                    // folder. A missing file just means no attachment.
                    if (System.IO.File.Exists(Path.Combine(_env.ContentRootPath, FolderName) + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + sFileExtension)))
                    {
                        Attachment invoiceAttachment = new Attachment(Path.Combine(_env.ContentRootPath, FolderName) + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + sFileExtension));
                        msgMail.Attachments.Add(invoiceAttachment);
                    }
                }
                bMainEmailinvalid = true;
                if (strEmail != null)
                {
                    if (strEmail.ToString().IndexOf("@") > 0)
                    {
                        if (strEmail.ToString().IndexOf(".") > 0)
                        {
                            if (strEmail.ToString().Length > 7)
                            {
                                bMainEmailinvalid = false;
                            }
                        }
                    }
                }
                if (!bMainEmailinvalid)
                {
                    using MailMessage msgMailC = new MailMessage(_siteConfigurationSettings.Value.sCompanyEmailAddress.ToString(), strEmail.ToString());
                    msgMailC.Subject = sPayType;
                    msgMailC.Body = strEmailNoSpecial;
                }
                // Only CARD and TELEPHONE ONLINE set a redirect here, to the sSSLPageLocation
                // setting followed by "Success". SubmitOrderData returns that in place of its own
                // default.
                switch (strPaymentMethod)
                {
                    case "PPAL":
                    case "GOOGLE":
                    case "BANK":
                        break;
                    case "CARD":
                        submitOrderDataRequestModel.redirectUrl = _siteConfigurationSettings.Value.sSSLPageLocation.ToString() + "Success";
                        break;
                    case "TELEPHONE ONLINE":
                        submitOrderDataRequestModel.redirectUrl = _siteConfigurationSettings.Value.sSSLPageLocation.ToString() + "Success";
                        break;
                    case "TELEPHONE BANK":
                        break;
                }
            }
            else
            {
                // The PPAL confirmation goes to its own folder, uses the same naming and overwrite
                // rules, and leaves out the card-holder section.
                string filePath = Path.Combine(_env.ContentRootPath, "_PayPalConfirmations") + "\\" + Path.GetFileName(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");
                string fileUrl = " Email = '_PayPalConfirmations\\" + EscapeSqlLiteral(submitOrderDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail) + ".txt' ";
                string tableName = " InvoiceMaster ";
                string condition = " CustomerID = " + Convert.ToInt32(submitOrderDataRequestModel.CustomerID).ToString();
                _orderPayslipsDataProvider.UpdateData(condition, fileUrl, tableName);
                using (sw = System.IO.File.CreateText(@filePath))
                {
                    sw.WriteLine(sFeedbackInfo + "\r\n" + strSection);
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so that a value such as "O'Neil" becomes "O''Neil" inside a
        /// quoted SQL literal. Null is returned unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
