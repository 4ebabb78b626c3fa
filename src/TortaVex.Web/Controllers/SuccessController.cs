/*
 * Runs after an order is placed. When the posted context carries an invoice number, it picks a
 * delivery wording from the customer's first delivery row. Depending on the request's google and
 * bank flags, it then rebuilds a plain-text order summary from the customer's stored records. That
 * summary is emailed to the company, with the saved invoice file attached, and a letter is emailed
 * to the customer; the bank path also writes the summary to a text file. SendMail and SendMailBank
 * fill the name and address fields, then hand off to SendData or SendDataBank. Those methods pass
 * results between their steps through instance fields such as sPayType, sFeedbackInfo, strEmail,
 * TotalCost and strEndDate. ClearSession runs last, because every step before it reads
 * activeContext.
 */
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Models.Entities;
using TortaVex.Web.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;

namespace TortaVex.Web.Controllers
{
    /// <summary>
    /// The controller-level template resolves to api/Success, so the action below answers POST
    /// api/Success/successdata. With [ApiController], the complex request model is bound from the
    /// request body.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SuccessController : ControllerBase
    {
        /// <summary>
        /// sName and the four address fields are filled by SendMail and SendMailBank from the
        /// customer row. They are then overwritten by the first delivery row when that row has both
        /// Address1 and Postcode.
        /// </summary>
        public string sName;
        public string sAddress1;
        public string sAddress2;
        public string sCity;
        public string sPostCode;
        /// <summary>
        /// Set to a label only when the request's PaymentMethod matches the single case SendMail
        /// handles; otherwise it keeps its previous value.
        /// </summary>
        public string sDocumentType;
        public string invDesc;
        /// <summary>
        /// Builds the mail subject across SendData/SendDataBank. It becomes "Payslips" when
        /// payslips exist, gains "/P60" or becomes "P60", becomes "P45" only while still empty, and
        /// finally gets " Order No: " plus the invoice number. For example, payslips plus P60 plus
        /// P45 with invoice INV7 gives "Payslips/P60 Order No: INV7".
        /// </summary>
        public string sPayType = "";
        /// <summary>
        /// Starts as a tab and "Payment Type: ". SendData and SendDataBank append an order-kind
        /// label, and the result is the first line of the company mail body and of the bank
        /// confirmation file. It is never reset, so a second call on the same instance appends
        /// again.
        /// </summary>
        public string sFeedbackInfo = "\tPayment Type: ";
        /// <summary>
        /// Customer's stored total as text, written by the personal-details step and parsed for the
        /// Grand Total line. If no customer row was found it stays null, Convert.ToDecimal turns
        /// that into 0, and the line reads "Grand Total= £0.00".
        /// </summary>
        private string TotalCost;
        /// <summary>
        /// Written by the employment step and read by the P45 step, so the employment step must run
        /// first. With no employer row it keeps whatever it held before.
        /// </summary>
        private string strEndDate;
        /// <summary>
        /// FolderName, sFileExtension and sInvoiceOutput are reloaded from configuration on every
        /// SuccessData call. FolderName and sFileExtension locate the invoice file that is attached
        /// to the company mail.
        /// </summary>
        public string FolderName = "";
        public string sFileExtension = "";
        public string sInvoiceOutput = "";
        /// <summary>
        /// Customer email from the personal-details step. It is part of the attachment and
        /// bank-file names and is the recipient of the customer mail, so it must be set before
        /// those steps run.
        /// </summary>
        private string strEmail = "";
        /// <summary>
        /// Instance default only; the value the caller sees is the response model's own
        /// strbankorder.
        /// </summary>
        public string strbankorder = "0";

        /// <summary>
        /// Database context used for every lookup. Each query filters by CustomerId, taken from
        /// activeContext.CustomerID.
        /// </summary>
        private readonly Renberel_TortavexContext _context;
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;
        /// <summary>
        /// Supplies the SMTP host and port, sender and company addresses, and the invoice folder
        /// and extension.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings;
        /// <summary>
        /// Its WebRootPath is the base directory for both the invoice attachments and the
        /// _bankconfirmations text files.
        /// </summary>
        private IWebHostEnvironment _env;
        public string DeliveryMessage = "through Royal Mail post, within 1 to 3 working day(s),";
        public string PayType = "Order";
        /// <summary>
        /// Only stores the injected services; all work happens per request in SuccessData.
        /// </summary>
        public SuccessController(IOptions<SiteConfigurationSettings> siteConfigurationSettings, Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider, IWebHostEnvironment env)
        {
            _siteConfigurationSettings = siteConfigurationSettings;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
            _env = env;
        }


        /// <summary>
        /// Always returns 200 with a response model. Its fields are filled only when
        /// activeContext.InvoiceNumber is non-empty; otherwise the model is returned with its
        /// defaults and no mail is sent.
        /// </summary>
        [Route("successdata")]
        [HttpPost]
        public ActionResult<object> SuccessData(SuccessDataRequestModel successDataRequestModel)
        {
            // ToString on a missing configuration value throws NullReferenceException before any
            // database or mail work, so all three settings must be present.
            FolderName = _siteConfigurationSettings.Value.FolderName.ToString();
            sFileExtension = _siteConfigurationSettings.Value.sFileExtension.ToString();
            sInvoiceOutput = _siteConfigurationSettings.Value.sInvoiceOutput.ToString();
            
            SuccessDataResponseModel successDataResponseModel = new SuccessDataResponseModel();

            // This guard decides everything; without an invoice number the request sends no mail,
            // writes no file and leaves activeContext untouched in the request.
            if (!string.IsNullOrEmpty(successDataRequestModel.activeContext.InvoiceNumber))
            {
                // PayType is copied only when non-empty, so an empty or null value leaves the
                // response model's default.
                if (!string.IsNullOrEmpty(successDataRequestModel.activeContext.PayType))
                    successDataResponseModel.PayType = successDataRequestModel.activeContext.PayType.ToString();
                List<DeliveryDetails> lstdelivery;
                // Convert.ToInt32 turns a null CustomerID into 0, so a missing id matches rows
                // stored with CustomerId 0 rather than failing. DeliveryType is eagerly loaded
                // because the switch below reads its name.
                lstdelivery = _context.DeliveryDetails
                   .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                   .Include(x => x.DeliveryType).ToList();
                // Only the first delivery row counts, and only when its id is positive; with no
                // rows the DeliveryMessage is left at the response default.
                if (lstdelivery.Count > 0 && lstdelivery[0].DeliveryDetailsId > 0)
                {
                    // Matching is on the full display name, exact and case-sensitive. Any other
                    // name, including the free recorded-post option listed in SendData, leaves
                    // DeliveryMessage unchanged. A row whose DeliveryType is null throws here.
                    switch (lstdelivery[0].DeliveryType.DeliveryTypeName)
                    {
                        case "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)":
                            successDataResponseModel.DeliveryMessage = "through Royal Mail post, on the next working day before 1.00 PM, ";
                            break;
                        case "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)":
                            successDataResponseModel.DeliveryMessage = "through Royal Mail post,  on the next working day before 9.00 AM, ";

                            break;
                        case "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)":
                            successDataResponseModel.DeliveryMessage = "through Royal Mail post, on next saturday before 1.00 PM, ";
                            break;
                        case "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)":
                            successDataResponseModel.DeliveryMessage = "through Royal Mail post, within 3 to 7 working day(s), ";
                            break;
                    } 
                }
                // The outer IsNullOrEmpty check already guarantees a value here, so this block
                // runs whenever the outer one does.
                if (successDataRequestModel.activeContext.InvoiceNumber != null)
                {

                    successDataResponseModel.InvoiceNumber = successDataRequestModel.activeContext.InvoiceNumber;

                    // Only the exact string "1" triggers the mail; any other value, or null, skips
                    // it.
                    if (successDataRequestModel.google == "1")
                    {
                        SendMail(successDataRequestModel);
                    }
                    
                    // The google and bank flags are independent, so both paths can run on the same
                    // instance. In that case sPayType and sFeedbackInfo still hold what the first
                    // path left in them.
                    if (successDataRequestModel.bank == "1")
                    {
                        // Tells the caller that the bank path ran, before the mail work that may
                        // throw.
                        successDataResponseModel.strbankorder = "1";
                        SendMailBank(successDataRequestModel);
                    }
                    // This must come after both mail calls, because they read CustomerID,
                    // PaymentMethod and InvoiceNumber from activeContext; the response then
                    // carries a null activeContext.
                    successDataRequestModel = ClearSession(successDataRequestModel);
                    successDataResponseModel.activeContext = successDataRequestModel.activeContext;
                }
            }
            
            return Ok(successDataResponseModel);
        }

        /// <summary>
        /// Prepares the name and address fields, then builds and sends mail through SendData only
        /// for the one PaymentMethod value in the switch below; any other method returns without
        /// sending anything.
        /// </summary>
        protected void SendMail(SuccessDataRequestModel successDataRequestModel)
        {
            List<CustomerMaster> lstcustomer;
            lstcustomer = _context.CustomerMaster
                       .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            // The customer address is taken only when both Address1 and Postcode are filled, so a
            // partial address leaves the fields at their previous values.
            if (lstcustomer.Count > 0)
            {
                sName = lstcustomer[0].Forename + " " + lstcustomer[0].Surname;
                if (!string.IsNullOrEmpty(lstcustomer[0].Address1) && !string.IsNullOrEmpty(lstcustomer[0].Postcode))
                {
                    sAddress1 = lstcustomer[0].Address1;
                    sAddress2 = lstcustomer[0].Address2;
                    sCity = lstcustomer[0].City;
                    sPostCode = lstcustomer[0].Postcode;
                }
            }

            List<DeliveryDetails> lstdelivery;
            lstdelivery = _context.DeliveryDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            // A complete first delivery address takes precedence over the customer address because
            // it is assigned second.
            if (lstdelivery.Count > 0 && !string.IsNullOrEmpty(lstdelivery[0].Address1) && !string.IsNullOrEmpty(lstdelivery[0].Postcode))
            {
                sAddress1 = lstdelivery[0].Address1;
                sAddress2 = lstdelivery[0].Address2;
                sCity = lstdelivery[0].City;
                sPostCode = lstdelivery[0].Postcode;
            }

            // The null check comes first because Equals on a null PaymentMethod would throw.
            if (successDataRequestModel.activeContext.PaymentMethod != null && successDataRequestModel.activeContext.PaymentMethod.Equals("GOOGLE"))
                sDocumentType = "Google";

            // Defaults to empty so that a null PaymentMethod falls into the default case instead
            // of throwing.
            string strPaymentMethod = "";
            if (successDataRequestModel.activeContext.PaymentMethod != null)
                strPaymentMethod = successDataRequestModel.activeContext.PaymentMethod.ToString();

            // SendData receives the matched method string and repeats the same comparison later to
            // choose the letter text.
            switch (strPaymentMethod)
            {
                case "GOOGLE":
                    SendData(strPaymentMethod, successDataRequestModel);
                    break;
                default:
                    break;
            }
            
           

        }

        /// <summary>
        /// Assembles three strings from the customer's records, using only the first row of each
        /// query. strSection is the order summary; strOrderNo is prepended only to the company
        /// copy; strEmailNoSpecial is the customer letter followed by the summary. It then mails
        /// the company with the invoice file attached and mails the customer when the address
        /// passes a format check. Any query, conversion or SMTP exception propagates to
        /// SuccessData.
        /// </summary>
        public void SendData(string strPaymentMethod, SuccessDataRequestModel successDataRequestModel)
        {
            
            string strSection = "";
            string strSectionPayment = "";
            string strName = "";
            string strOrderNo = "";
            string strDOB = "";
            string strEmailNoSpecial = "";

            List<InvoiceMaster> lstinvoice;
            // The order number shown to the company comes from the customer's first InvoiceMaster
            // row. This can differ from the request's InvoiceNumber, which is used in the subject
            // and letter.
            lstinvoice = _context.InvoiceMaster
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstinvoice.Count > 0)
            {
                strOrderNo = "\tOrder No: " + lstinvoice[0].InvoiceNumber.ToString() + "\r\n";
            }

            List<P45details> lstdob;
            // The date of birth is read from the first P45 row; without one the DOB entry is
            // omitted from the personal section.
            lstdob = _context.P45details.Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstdob.Count > 0 && !string.IsNullOrEmpty(lstdob[0].Dob))
            {
                strDOB = lstdob[0].Dob.ToString();
            }


            List<CustomerMaster> lstcustomer;
            // Title is eagerly loaded and later concatenated as an object, so the text is whatever
            // its ToString returns; a null Title adds nothing.
            lstcustomer = _context.CustomerMaster.Include(x => x.Title)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();


            if (lstcustomer.Count > 0)
            {
                // The order-taker line goes into strOrderNo, so it appears only in the company
                // copy, which strOrderNo prefixes.
                if (!string.IsNullOrEmpty(lstcustomer[0].OrderTakenBy))
                {
                    strOrderNo = strOrderNo + "\tOrder Taken By: " + lstcustomer[0].OrderTakenBy.ToString() + "\r\n";
                }

                // Personal details form the first block of the summary; later blocks are appended
                // in fixed order: employment, P45, payslips, P60, extras, delivery, items, total,
                // feedback.
                strSection += "\r\n-------------------Personal Details---------------------\r\n\r\n";
                strSection += lstcustomer[0].Title + " ";
                strName = lstcustomer[0].Forename + " " + lstcustomer[0].Surname;
                strSection += strName + "\r\n";
                strSection += lstcustomer[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(lstcustomer[0].Address2))
                {
                    strSection += lstcustomer[0].Address2 + "\r\n";
                }
                strSection += lstcustomer[0].City + "\r\n";
                strSection += lstcustomer[0].Postcode + "\r\n";
                // DOB is printed only when found; NI number, tax code, phone, fax and email are
                // always printed, even when empty.
                if (strDOB.ToString() != "")
                    strSection += "DOB: " + strDOB.ToString() + "\t";
                strSection += "NI No: " + lstcustomer[0].Ninumber + "\t";
                strSection += "Tax Code: " + lstcustomer[0].Taxcode + "\t";
                strSection += "Phone: " + lstcustomer[0].Phone + "\r\n";
                strSection += "Fax: " + lstcustomer[0].Fax + "\t";
                strSection += "Email: " + lstcustomer[0].Email + "\r\n\r\n";
                // ToString throws if the customer's Email is null, which stops the whole mail
                // process.
                strEmail = lstcustomer[0].Email.ToString();
                // The grand total is stored as text here and converted back to decimal after the
                // item lines.
                TotalCost = lstcustomer[0].TotalCost.ToString();
            }

            //********************Employment Details***************************************************

            List<EmployerMaster> lstemployer;

            // SalaryAmountType is eagerly loaded for the salary-unit text; only the first employer
            // row is printed.
            lstemployer = _context.EmployerMaster.Include(x => x.SalaryAmountType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            if (lstemployer.Count > 0)
            {

                strSection += "\r\n-------------------Employment Details---------------------\r\n\r\n";
                strSection += "Name: " + lstemployer[0].EmployerName + "\r\n";
                if (!string.IsNullOrEmpty(lstemployer[0].EmployerAddress))
                {
                    strSection += "Address: " + lstemployer[0].EmployerAddress + "\r\n";
                    strSection += lstemployer[0].EmployerPostcode + "\r\n";
                }

                // Dates are rendered as day-month-four-digit-year. The end date is held in
                // strEndDate rather than printed, so it can appear beside the P45 block instead.
                strSection += "Job Started Before or On: " + Convert.ToDateTime(lstemployer[0].StartDate).ToString("dd-MM-yyyy") + "\r\n";
                strEndDate = Convert.ToDateTime(lstemployer[0].EndDate).ToString("dd-MM-yyyy");

                if (lstemployer[0].AnnualSalary != "")
                {
                    // The pound sign is stripped from the stored salary text, so "£25,000" prints
                    // as "25,000".
                    strSection += "Annual Salary: " + lstemployer[0].AnnualSalary.ToString().Replace("£", "") + " ";
                }
                if (lstemployer[0].SalaryAmountType.SalaryAmountType != "")
                {
                    strSection += lstemployer[0].SalaryAmountType.SalaryAmountType + " ";
                }
                if (lstemployer[0].SalaryType.SalaryType != "")
                {
                    strSection += "Paid By: " + lstemployer[0].SalaryType.SalaryType + "\r\n";
                }
            }

            //***********************P45 Details*********************************          
            List<P45details> lstp45details;

            lstp45details = _context.P45details.Include(x => x.SalaryAmountType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            // The "Job Ended on" line is printed only when a P45 row exists, using the end date
            // saved by the employment step, and it sits just above the P45 heading.
            if (lstp45details.Count > 0)
            {
                strSection += "Job Ended on: " + strEndDate + " ";
                strSection += "\r\n-------------------P45 Details---------------------\r\n\r\n";
                // Only the first P45 row is summarised; its salary loses the pound sign the same
                // way as the employer salary.
                strSection += "Annual Salary: " + lstp45details[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection += lstp45details[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection += "Tax Office Name: " + lstp45details[0].TaxOfficeName + "\r\n";
                strSection += "Tax Office Ref No: " + lstp45details[0].ReferrenceNumber + "\r\n";

            }
            //***********************Payslips Details*********************************
            List<PayslipDetails> lstpayslip;

            // Only the first payslip row's date range and type are printed in this section; the
            // quantity and price come later under Items Purchased.
            lstpayslip = _context.PayslipDetails.Include(x => x.PayslipType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            if (lstpayslip.Count > 0)
            {
                strSection += "\r\n-------------------Payslips Details---------------------\r\n\r\n";
                strSection += Convert.ToDateTime(lstpayslip[0].FromDate).ToString("dd-MM-yyyy") + " ";
                strSection += "To: " + Convert.ToDateTime(lstpayslip[0].ToDate).ToString("dd-MM-yyyy") + " ";
                strSection += lstpayslip[0].PayslipType.PayslipType + " ";

            }
            //***********************P60 Details*********************************

            List<P60details> lstp60details;

            lstp60details = _context.P60details.Include(x => x.SalaryAmountType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            if (lstp60details.Count > 0)
            {
                // The P60 block has the same layout as the P45 block, plus the tax year.
                strSection += "\r\n-------------------P60 Details---------------------\r\n\r\n";
                strSection += "Annual Salary: " + lstp60details[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection += lstp60details[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection += "Tax Office Name: " + lstp60details[0].TaxOfficeName + " \r\n";
                strSection += "Tax Office Ref No: " + lstp60details[0].ReferrenceNumber + "\r\n";
                strSection += "Tax Year: " + lstp60details[0].TaxYear + "\r\n";
            }
            //****************************Extra Information By customer**************************
            List<ExtraDetails> lstextradetails;

            // Only the first extras row's free-text description is shown here; each extra item is
            // priced separately later.
            lstextradetails = _context.ExtraDetails.Include(x => x.ExtraItem)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();


            if (lstextradetails.Count > 0)
            {
                strSection += "\r\n-------------------Extras---------------------\r\n";
                strSection += "Extras Details: \t" + lstextradetails[0].Description + "\r\n";
            }
            //*****************************Delivery Details******************************
            List<DeliveryDetails> lstdeliverydetails;

            lstdeliverydetails = _context.DeliveryDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            // A row with a null FullName skips the whole delivery block; an empty but non-null
            // name still prints it.
            if (lstdeliverydetails.Count > 0 && lstdeliverydetails[0].FullName != null)
            {
                strSection += "\r\n-------------------Delivery Details---------------------\r\n\r\n";
                strSection += lstdeliverydetails[0].FullName + "\r\n";
                strSection += lstdeliverydetails[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(lstdeliverydetails[0].Address2))
                {
                    strSection += lstdeliverydetails[0].Address2 + "\r\n";
                }
                strSection += lstdeliverydetails[0].City + "\r\n";
                strSection += lstdeliverydetails[0].Postcode + "\r\n";
            }

            List<CardDetails> lstcarddetails;

            lstcarddetails = _context.CardDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstcarddetails.Count > 0)
            {
                strSectionPayment = "";
                strSectionPayment = "\r\n-------------------Card Holder Details---------------------\r\n\r\n";
                strSectionPayment += "Card Transaction Reference No: " + successDataRequestModel.activeContext.sReference + "\r\n";
                strSectionPayment += "Name: " + lstcarddetails[0].FullName + "\r\n";
                strSectionPayment += "Address: " + lstcarddetails[0].Address1 + "\r\n";
                if (lstcarddetails[0].Address2 != "")
                {
                    strSectionPayment += lstcarddetails[0].Address2 + "\r\n";
                }
                strSectionPayment += lstcarddetails[0].City + "\r\n";
                strSectionPayment += lstcarddetails[0].Postcode + "\r\n";
                strSectionPayment += "Card Number: " + lstcarddetails[0].CardNumber + "\t";
                strSectionPayment += "Security Code: " + lstcarddetails[0].SecurityCode + "\r\n";
                strSectionPayment += "Expiry Date: " + lstcarddetails[0].ExpiryMonth.ToString() + "/ " + lstcarddetails[0].ExpiryYear.ToString() + "\t";
                strSectionPayment += "Issue No: " + lstcarddetails[0].IssueNumber.ToString() + "\t";
                strSectionPayment += "Issue Date: " + lstcarddetails[0].IssueMonth.ToString() + "/ " + lstcarddetails[0].IssueYear.ToString() + "\r\n\r\n";

            }
            // The heading is always written, even when no item rows follow.
            strSection += "\r\n-------------------Items Purchased---------------------\r\n";
            List<PayslipDetails> lstpayslipdetails;

            // Payslip lines are priced from PayslipItemType, which is eagerly loaded; only the
            // first row's quantity is used.
            lstpayslipdetails = _context.PayslipDetails.Include(x => x.PayslipItemType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstpayslipdetails.Count > 0)
            {

                string strPrice = "";

                // Tiered pricing on the quantity: above 3, each extra copy adds AdditionalCost to
                // the base Price; exactly 2 is Price minus 5; exactly 1 is Price minus 10; 3, 0 or
                // negative charge Price. With Price 30 and AdditionalCost 8, quantity 5 gives
                // (5-3)*8+30 = 46, quantity 2 gives 25 and quantity 1 gives 20.
                if (Convert.ToInt16(lstpayslipdetails[0].Quantity) > 3)
                {

                    strPrice = (((Convert.ToDouble(lstpayslipdetails[0].Quantity) - 3) * Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.AdditionalCost)) + Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price)).ToString();
                }
                else if (Convert.ToInt16(lstpayslipdetails[0].Quantity) == 2)
                {

                    strPrice = (Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price) - 5).ToString();
                }
                else if (Convert.ToInt16(lstpayslipdetails[0].Quantity) == 1)
                {
                    strPrice = (Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price) - 10).ToString();
                }
                else
                {
                    strPrice = Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price).ToString();
                }
                // The double result is round-tripped through text into decimal and formatted with
                // two places, so 46 prints as "46.00" and 25.5 as "25.50". Both conversions use
                // the current culture.
                strPrice = Convert.ToDecimal(strPrice).ToString("0.00");
                strSection = strSection + " " + lstpayslipdetails[0].Quantity.ToString() + "  " + lstpayslipdetails[0].PayslipItemType.PayslipItemType.ToString() + "  £" + strPrice  + " \r\n";
                // Overwrites any earlier value, so payslips always start the subject.
                sPayType = "Payslips";
            }


            List<P60details> listP60details;
            listP60details = _context.P60details.Include(x => x.P60item)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (listP60details.Count > 0)
            {

                // A P60 item is always listed with quantity 1 at its item price.
                strSection = strSection + " 1 " + listP60details[0].P60item.P60itemName.ToString() + "  £" + Convert.ToDecimal(listP60details[0].P60item.Price).ToString("0.00") + " \r\n";
                // Produces "P60" on its own or "Payslips/P60"; the slash later becomes " and " in
                // the customer letter.
                if (sPayType.Length == 0)
                    sPayType = "P60";
                else
                    sPayType = sPayType + "/P60";

            }

            List<P45details> listP45details;
            listP45details = _context.P45details.Include(x => x.P45item)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (listP45details.Count > 0)
            {                
                // The P45 item is listed at its price, but it appears in the subject only when
                // neither payslips nor P60 were found. For example, payslips plus P45 gives
                // "Payslips".
                strSection = strSection + " 1 " + listP45details[0].P45item.P45itemName.ToString() + "  £" + Convert.ToDecimal(listP45details[0].P45item.Price).ToString("0.00") + " \r\n";
                if (sPayType.Length == 0)
                    sPayType = "P45";
            }

            List<DeliveryDetails> listDeliverydetails;

            // This second delivery query eagerly loads DeliveryType to price the delivery line;
            // rows without a type name add no line.
            listDeliverydetails = _context.DeliveryDetails.Include(x => x.DeliveryType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (listDeliverydetails.Count > 0)
            {
                string strdeliverytype = "";
                if (!string.IsNullOrEmpty(listDeliverydetails[0].DeliveryType.DeliveryTypeName))
                {
                    // Known display names are shortened for the item list, and any other name is
                    // printed in full. For example, the 9.00 AM option prints as "9.00 AM
                    // Delivery" with its stored price.
                    switch (listDeliverydetails[0].DeliveryType.DeliveryTypeName.ToString())
                    {
                        case "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)":
                            strdeliverytype = "1.00 PM Delivery ";
                            break;
                        case "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)":
                            strdeliverytype = "9.00 AM Delivery ";
                            break;
                        case "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)":
                            strdeliverytype = "1.00 PM Saturday Delivery ";
                            break;
                        case "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)":
                            strdeliverytype = "Overseas Delivery ";
                            break;
                        case "1st Class Recorded Post (Free of Charge)":
                            strdeliverytype = "1st Class Recorded Post ";
                            break;
                        default:
                            strdeliverytype = listDeliverydetails[0].DeliveryType.DeliveryTypeName.ToString();
                            break;
                    }
                    strSection = strSection + " 1 " + strdeliverytype + "  £" + Convert.ToDecimal(listDeliverydetails[0].DeliveryType.Price).ToString("0.00") + " \r\n";
                }
            }
            //********************************************Extra Items***********************************
            List<ExtraDetails> listExtraDetails;
            // The inner join keeps only extras whose ExtraItemId exists in ExtraItemMaster. Each
            // kept row becomes its own priced line, unlike the description block, which shows only
            // the first row.
            listExtraDetails = _context.ExtraDetails.Join(_context.ExtraItemMaster,
                c => c.ExtraItemId, a => a.ExtraItemId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (listExtraDetails.Count > 0)
            {
                for (int i = 0; i < listExtraDetails.Count; i++)
                {
                    // Rows with a null item name are skipped rather than printed blank.
                    if (listExtraDetails[i].ExtraItem.ExtraItemName != null)
                    {
                        strSection = strSection + " 1 " + listExtraDetails[i].ExtraItem.ExtraItemName.ToString() + "  £" + Convert.ToDecimal(listExtraDetails[i].ExtraItem.Price).ToString("0.00") + " \r\n";
                    }
                }

            }
            //********************************************End Extra Items***********************************
            List<AdditionalInformation> listAdditionalInformation;


            listAdditionalInformation = _context.AdditionalInformation
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (listAdditionalInformation.Count > 0)
            {
                // Fax and email copies are fixed £4.95 lines, driven by the first
                // AdditionalInformation row's flags; Convert.ToBoolean treats a null flag as
                // false.
                if (Convert.ToBoolean(listAdditionalInformation[0].FaxRequired))
                {
                    strSection = strSection + " 1 Fax Required  £4.95 \r\n";
                }
                if (Convert.ToBoolean(listAdditionalInformation[0].EmailRequired))
                {
                    strSection = strSection + " 1 Email Required  £4.95 \r\n";
                }

            }
            strSection = strSection + "\r\n";
            // The grand total is the customer's stored TotalCost, not a sum of the item lines
            // above, so the two can disagree.
            strSection = strSection + "Grand Total= £" + Convert.ToDecimal(TotalCost).ToString("0.00") + "\r\n";
            //********************ADDITIONAL INFORMATION*************
            List<AdditionalInformation> listFeedback;
            // The feedback line is printed only when the first AdditionalInformation row has a
            // non-empty Description; the heading is written either way.
            listFeedback = _context.AdditionalInformation
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            strSection = strSection + "\r\n-------------------Additional Information/Feedback---------------------\r\n";
            if (listFeedback.Count > 0 && listFeedback[0].Description.ToString().Length != 0)
            {
                strSection = strSection + "Feedback: " + listFeedback[0].Description + "\r\n";
            }
            // This uses the server's local time in the current culture's default format, while
            // SendDataBank formats date and time explicitly.
            strSection = strSection + "Order Date: " + System.DateTime.Now.ToString() + "\r\n";

            // The order number is appended only now, after every item step has finished shaping
            // sPayType.
            sPayType = sPayType + " Order No: " + successDataRequestModel.activeContext.InvoiceNumber;
            switch (strPaymentMethod)
            {
                // The customer letter is built only for this method value; for any other value
                // strEmailNoSpecial stays empty and the customer receives just the summary.
                case "GOOGLE":


                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    // The " Order No: ..." suffix is removed and slashes become " and ", so
                    // "Payslips/P60 Order No: INV7" reads "Payslips and P60".
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering the following " + sPayType.Replace(" Order No: " + successDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + "\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + successDataRequestModel.activeContext.InvoiceNumber + "\r\n\r\n";
                    // invTotal is inserted as it arrives, without the two-decimal formatting the
                    // bank letters apply.
                    strEmailNoSpecial = strEmailNoSpecial + "Your order will only be posted once the payment is confirmed by Google Checkout, if you have not made the payment as yet, please do so by logging into your Google account, and send a payment of: " + successDataRequestModel.activeContext.invTotal + ", to: info@payments.example ";
                    strEmailNoSpecial = strEmailNoSpecial + "\r\n";
                    // Adds " Google Order" after the "Payment Type: " prefix; on a second call the
                    // same instance would append the label again.
                    sFeedbackInfo = sFeedbackInfo + " Google Order";
                    break;
                default:
                    break;
            }
            // The customer letter carries the summary without the order-number and order-taker
            // prefix.
            strEmailNoSpecial = strEmailNoSpecial + "\r\n" + strSection;

            // Only the company copy gets strOrderNo at the top.
            strSection = strOrderNo + strSection;

            // The flag is false at this point, so the company mail is sent from the configured
            // sNoEmailAddress.
            bool bMainEmailinvalid = false;
            using SmtpClient oSmtpClient = new SmtpClient(_siteConfigurationSettings.Value.sSmtpHost, _siteConfigurationSettings.Value.iSmtpPort);

            //********* Mail to company ************
            string strFromEmail;

            if (!bMainEmailinvalid)
                strFromEmail = _siteConfigurationSettings.Value.sNoEmailAddress.ToString();
            else
                strFromEmail = strEmail.ToString();

            using MailMessage oMail = new MailMessage(strFromEmail, _siteConfigurationSettings.Value.sCompanyEmailAddress.ToString());
            // Company and customer mails share the same subject, for example "Payslips/P60 Order
            // No: INV7".
            oMail.Subject = sPayType;
            // The company body is the feedback label line followed by the prefixed summary.
            if (strPaymentMethod == "GOOGLE")
                oMail.Body = sFeedbackInfo + "\r\n" + strSection;

            Attachment invoiceAttachment = new Attachment(System.IO.Path.Combine(_env.WebRootPath, FolderName) + "\\" + System.IO.Path.GetFileName(successDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + sFileExtension));

            oMail.Attachments.Add(invoiceAttachment);
            // If this send throws, the exception leaves the method and the customer mail below is
            // not attempted.
            oSmtpClient.Send(oMail);


            /////********* Mail to customer ************
            bMainEmailinvalid = true;

            if ((strEmail != null) && (strEmail.ToString().IndexOf("@") > 0) && (strEmail.ToString().IndexOf(".") > 0) && (strEmail.ToString().Length > 7))
                bMainEmailinvalid = false;

            if (!bMainEmailinvalid)
            {
                using MailMessage oMailCustomer = new MailMessage(_siteConfigurationSettings.Value.sCompanyEmailAddress.ToString(), strEmail.ToString());
                oMailCustomer.Subject = sPayType;
                oMailCustomer.Body = strEmailNoSpecial;
                oSmtpClient.Send(oMailCustomer);
            }
            //********** End Mail to customer **************

        }

        //*********************** bank *******************************
        protected void SendMailBank(SuccessDataRequestModel successDataRequestModel)
        {
            List<CustomerMaster> lstcustomer;
            lstcustomer = _context.CustomerMaster
                       .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstcustomer.Count > 0)
            {
                sName = lstcustomer[0].Forename + " " + lstcustomer[0].Surname;
                // As in SendMail, the customer address is used only when Address1 and Postcode are
                // both present.
                if (!string.IsNullOrEmpty(lstcustomer[0].Address1) && !string.IsNullOrEmpty(lstcustomer[0].Postcode))
                {
                    sAddress1 = lstcustomer[0].Address1;
                    sAddress2 = lstcustomer[0].Address2;
                    sCity = lstcustomer[0].City;
                    sPostCode = lstcustomer[0].Postcode;
                }
            }

            List<DeliveryDetails> lstdelivery;
            lstdelivery = _context.DeliveryDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            // A complete first delivery address replaces the customer address because it is
            // assigned second.
            if (lstdelivery.Count > 0 && !string.IsNullOrEmpty(lstdelivery[0].Address1) && !string.IsNullOrEmpty(lstdelivery[0].Postcode))

            {
                        sAddress1 = lstdelivery[0].Address1;
                        sAddress2 = lstdelivery[0].Address2;
                        sCity = lstdelivery[0].City;
                        sPostCode = lstdelivery[0].Postcode;
            }
            string strPaymentMethod = "";
            if (successDataRequestModel.activeContext.PaymentMethod != null)
                strPaymentMethod = successDataRequestModel.activeContext.PaymentMethod.ToString();

            // Both bank variants run the same builder, which then branches on the method string
            // for the letter text and the file.
            switch (strPaymentMethod)
            {
                case "BANK":
                    SendDataBank(strPaymentMethod, successDataRequestModel);
                    break;
                case "TELEPHONE BANK":
                    SendDataBank(strPaymentMethod, successDataRequestModel);
                    break;
                default:
                    break;
            }

        }
       
        /// <summary>
        /// Builds the same order summary as SendData but with inner joins, writes the summary and
        /// card-holder block to a text file under _bankconfirmations, and mails the company with
        /// the invoice attached. The customer receives a letter with payment instructions, provided
        /// the address passes the format check.
        /// </summary>
        public void SendDataBank(string strPaymentMethod, SuccessDataRequestModel successDataRequestModel)
        {
            StreamWriter oSWBank = null;
            string strSection = "";
            string strSectionPayment = "";
            string strName = "";
            string strOrderNo = "";
            string strEmailNoSpecial = "";
            string dateOfBirth = "";

            // As in SendData, the prefix order number comes from the first InvoiceMaster row for
            // the customer.
            List<InvoiceMaster> lstinvoice;
            lstinvoice = _context.InvoiceMaster
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstinvoice.Count > 0)
            {
                strOrderNo = "\tOrder No: " + lstinvoice[0].InvoiceNumber.ToString() + "\r\n";
            }

            List<P45details> lstdob;
            lstdob = _context.P45details.Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstdob.Count > 0 && !string.IsNullOrEmpty(lstdob[0].Dob))
            {
                dateOfBirth = lstdob[0].Dob.ToString();
            }
            //*************PERSONAL INFORMATION***************
            List<CustomerMaster> lstcustomer;
            // The inner join with TitleMaster drops customers whose TitleId has no match, and in
            // that case the whole personal section, email and total are skipped.
            lstcustomer = _context.CustomerMaster.Join(_context.TitleMaster,
                c => c.TitleId, a => a.TitleId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();


            if (lstcustomer.Count > 0)
            {
                if (!string.IsNullOrEmpty(lstcustomer[0].OrderTakenBy))
                {
                    strOrderNo = strOrderNo + "\tOrder Taken By: " + lstcustomer[0].OrderTakenBy.ToString() + "\r\n";
                }

                strName = lstcustomer[0].Forename + " " + lstcustomer[0].Surname;
                // Unlike SendData, this heading has no leading blank line, because the personal
                // block is the first text in the summary.
                strSection += "-------------------Personal Details---------------------\r\n\r\n";
                strSection += lstcustomer[0].Title + " ";
                strSection += strName + "\r\n";
                strSection += lstcustomer[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(lstcustomer[0].Address2))
                {
                    strSection += lstcustomer[0].Address2 + "\r\n";
                }
                strSection += lstcustomer[0].City + "\r\n";
                strSection += lstcustomer[0].Postcode + "\r\n";
                if (dateOfBirth.ToString() != "")
                    strSection += "DOB: " + dateOfBirth.ToString() + "\t";
                strSection += "NI No: " + lstcustomer[0].Ninumber + "\t";
                strSection += "Tax Code: " + lstcustomer[0].Taxcode + "\t";
                strSection += "Phone: " + lstcustomer[0].Phone + "\r\n";
                strSection += "Fax: " + lstcustomer[0].Fax + "\t";
                strSection += "Email: " + lstcustomer[0].Email + "\r\n\r\n";
                // This must succeed before the file path, attachment name and customer recipient
                // below can be built from strEmail.
                strEmail = lstcustomer[0].Email.ToString();
                TotalCost = lstcustomer[0].TotalCost.ToString();
            }

            //********************Employment Details***************************************************

            List<EmployerMaster> lstemployer;

            // Only employer rows whose SalaryAmountTypeId matches a SalaryAmountTypeMaster row are
            // kept, so a missing match removes the employment block.
            lstemployer = _context.EmployerMaster.Join(_context.SalaryAmountTypeMaster,
                c => c.SalaryAmountTypeId, a => a.SalaryAmountTypeId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (lstemployer.Count > 0)
            {

                strSection += "\r\n-------------------Employment Details---------------------\r\n\r\n";
                strSection += "Name: " + lstemployer[0].EmployerName + "\r\n";
                if (!string.IsNullOrEmpty(lstemployer[0].EmployerAddress))
                {
                    strSection += "Address: " + lstemployer[0].EmployerAddress + "\r\n";
                    strSection += lstemployer[0].EmployerPostcode + "\r\n";
                }

                strSection += "Job Started Before or On: " + Convert.ToDateTime(lstemployer[0].StartDate).ToString("dd-MM-yyyy") + "\r\n";
                // Stored for the P45 step below, which prints it only if a P45 row exists.
                strEndDate = Convert.ToDateTime(lstemployer[0].EndDate).ToString("dd-MM-yyyy");

                if (lstemployer[0].AnnualSalary != "")
                {
                    strSection += "Annual Salary: " + lstemployer[0].AnnualSalary.ToString().Replace("£", "") + " ";
                }
                if (lstemployer[0].SalaryAmountType.SalaryAmountType != "")
                {
                    strSection += lstemployer[0].SalaryAmountType.SalaryAmountType + " ";
                }
                if (lstemployer[0].SalaryType.SalaryType != "")
                {
                    strSection += "Paid By: " + lstemployer[0].SalaryType.SalaryType + "\r\n";
                }
            }

            //***********************P45 Details*********************************          
            List<P45details> lstp45details;

            // The P45 block needs a matching salary-amount type; otherwise it is skipped along
            // with the "Job Ended on" line.
            lstp45details = _context.P45details.Join(_context.SalaryAmountTypeMaster,
                c => c.SalaryAmountTypeId, a => a.SalaryAmountTypeId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (lstp45details.Count > 0)
            {
                strSection += "Job Ended on: " + strEndDate + " ";
                strSection += "\r\n-------------------P45 Details---------------------\r\n\r\n";
                strSection += "Annual Salary: " + lstp45details[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection += lstp45details[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection += "Tax Office Name: " + lstp45details[0].TaxOfficeName + "\r\n";
                strSection += "Tax Office Ref No: " + lstp45details[0].ReferrenceNumber + "\r\n";

            }
            //***********************Payslips Details*********************************
            List<PayslipDetails> lstpayslip;

            // Payslip rows need a matching PayslipTypeMaster row to appear in this block.
            lstpayslip = _context.PayslipDetails.Join(_context.PayslipTypeMaster,
                c => c.PayslipTypeId, a => a.PayslipTypeId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (lstpayslip.Count > 0)
            {
                strSection += "\r\n-------------------Payslips Details---------------------\r\n\r\n";
                strSection += Convert.ToDateTime(lstpayslip[0].FromDate).ToString("dd-MM-yyyy") + " ";
                strSection += "To: " + Convert.ToDateTime(lstpayslip[0].ToDate).ToString("dd-MM-yyyy") + " ";
                strSection += lstpayslip[0].PayslipType.PayslipType + " ";

            }
            //***********************P60 Details*********************************

            List<P60details> lstp60details;

            // P60 rows without a matching salary-amount type are dropped from the P60 block.
            lstp60details = _context.P60details.Join(_context.SalaryAmountTypeMaster,
                c => c.SalaryAmountTypeId, a => a.SalaryAmountTypeId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (lstp60details.Count > 0)
            {
                strSection += "\r\n-------------------P60 Details---------------------\r\n\r\n";
                strSection += "Annual Salary: " + lstp60details[0].AnnualSalary.ToString().Replace("£", "") + " ";
                strSection += lstp60details[0].SalaryAmountType.SalaryAmountType + "\r\n";
                strSection += "Tax Office Name: " + lstp60details[0].TaxOfficeName + " \r\n";
                strSection += "Tax Office Ref No: " + lstp60details[0].ReferrenceNumber + "\r\n";
                strSection += "Tax Year: " + lstp60details[0].TaxYear + "\r\n";
            }
            //****************************Extra Information By customer**************************
            List<ExtraDetails> lstextradetails;

            // The inner join limits the extras description to rows whose item exists in
            // ExtraItemMaster.
            lstextradetails = _context.ExtraDetails.Join(_context.ExtraItemMaster,
                c => c.ExtraItemId, a => a.ExtraItemId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (lstextradetails.Count > 0)
            {
                strSection += "\r\n-------------------Extras---------------------\r\n";
                strSection += "Extras Details: \t" + lstextradetails[0].Description + "\r\n";
            }
            //*****************************Delivery Details******************************
            List<DeliveryDetails> lstdeliverydetails;

            lstdeliverydetails = _context.DeliveryDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();

            // Unlike SendData, an empty FullName also skips the delivery block.
            if (lstdeliverydetails.Count > 0 && !string.IsNullOrEmpty(lstdeliverydetails[0].FullName))
            {
                strSection += "\r\n-------------------Delivery Details---------------------\r\n\r\n";
                strSection += lstdeliverydetails[0].FullName + "\r\n";
                strSection += lstdeliverydetails[0].Address1 + "\r\n";
                if (!string.IsNullOrEmpty(lstdeliverydetails[0].Address2))
                {
                    strSection += lstdeliverydetails[0].Address2 + "\r\n";
                }
                strSection += lstdeliverydetails[0].City + "\r\n";
                strSection += lstdeliverydetails[0].Postcode + "\r\n";
            }

            //***************************Account Holder Details*****************************************
            List<CardDetails> lstcarddetails;

            // The card-holder block is kept apart in strSectionPayment so that it goes into the
            // bank confirmation file but not into the mail bodies.
            lstcarddetails = _context.CardDetails
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstcarddetails.Count > 0)
            {
                strSectionPayment = "";
                strSectionPayment = "\r\n-------------------Card Holder Details---------------------\r\n\r\n";
                strSectionPayment += "Card Transaction Reference No: " + successDataRequestModel.activeContext.sReference + "\r\n";
                strSectionPayment += "Name: " + lstcarddetails[0].FullName + "\r\n";
                strSectionPayment += "Address: " + lstcarddetails[0].Address1 + "\r\n";
                if (lstcarddetails[0].Address2 != "")
                {
                    strSectionPayment += lstcarddetails[0].Address2 + "\r\n";
                }
                strSectionPayment += lstcarddetails[0].City + "\r\n";
                strSectionPayment += lstcarddetails[0].Postcode + "\r\n";
                strSectionPayment += "Card Number: " + lstcarddetails[0].CardNumber + "\t";
                strSectionPayment += "Security Code: " + lstcarddetails[0].SecurityCode + "\r\n";
                strSectionPayment += "Expiry Date: " + lstcarddetails[0].ExpiryMonth.ToString() + "/ " + lstcarddetails[0].ExpiryYear.ToString() + "\t";
                strSectionPayment += "Issue No: " + lstcarddetails[0].IssueNumber.ToString() + "\t";
                strSectionPayment += "Issue Date: " + lstcarddetails[0].IssueMonth.ToString() + "/" + lstcarddetails[0].IssueYear.ToString() + "\r\n\r\n";

            }
            // From here the item pricing matches SendData: the same quantity tiers, fixed £4.95
            // extras and stored grand total.
            strSection += "\r\n-------------------Items Purchased---------------------\r\n";
            List<PayslipDetails> lstpayslipdetails;

            lstpayslipdetails = _context.PayslipDetails.Include(x => x.PayslipItemType)
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            if (lstpayslipdetails.Count > 0)
            {

                string strPrice = "";

                // Same tiers as SendData: above 3 adds AdditionalCost per copy over 3, 2 deducts
                // 5, 1 deducts 10, otherwise the base Price. With Price 40 and AdditionalCost 6,
                // quantity 4 gives 46.00.
                if (Convert.ToInt16(lstpayslipdetails[0].Quantity) > 3)
                {

                    strPrice = (((Convert.ToDouble(lstpayslipdetails[0].Quantity) - 3) * Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.AdditionalCost)) + Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price)).ToString();
                }
                else if (Convert.ToInt16(lstpayslipdetails[0].Quantity) == 2)
                {

                    strPrice = (Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price) - 5).ToString();
                }
                else if (Convert.ToInt16(lstpayslipdetails[0].Quantity) == 1)
                {
                    strPrice = (Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price) - 10).ToString();
                }
                else
                {
                    strPrice = Convert.ToDouble(lstpayslipdetails[0].PayslipItemType.Price).ToString();
                }
                strPrice = Convert.ToDecimal(strPrice).ToString("0.00");
                strSection = strSection + " " + lstpayslipdetails[0].Quantity.ToString() + "  " + lstpayslipdetails[0].PayslipItemType.PayslipItemType.ToString() + "  £" + strPrice  + " \r\n";
                // Payslips reset the subject to "Payslips" before P60 and P45 are considered.
                sPayType = "Payslips";
            }


            List<P60details> listP60details;
            // The P60 item line appears only when the row's P60itemId matches a P60itemMaster row.
            listP60details = _context.P60details.Join(_context.P60itemMaster,
                c => c.P60itemId, a => a.P60itemId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (listP60details.Count > 0)
            {

                strSection = strSection + " 1 " + listP60details[0].P60item.P60itemName.ToString() + "  £" + Convert.ToDecimal(listP60details[0].P60item.Price).ToString("0.00") + " \r\n";
                // The subject becomes "P60" alone or "Payslips/P60".
                if (sPayType.Length == 0)
                    sPayType = "P60";
                else
                    sPayType = sPayType + "/P60";

            }

            List<P45details> listP45details;
            // The P45 line requires a matching P45itemMaster row and sets the subject only when it
            // is still empty.
            listP45details = _context.P45details.Join(_context.P45itemMaster,
                c => c.P45itemId, a => a.P45itemId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (listP45details.Count > 0)
            {
                strSection = strSection + " 1 " + listP45details[0].P45item.P45itemName.ToString() + "  £" + Convert.ToDecimal(listP45details[0].P45item.Price).ToString("0.00") + " \r\n";
                if (sPayType.Length == 0)
                    sPayType = "P45";
            }

            List<DeliveryDetails> listDeliverydetails;

            // The inner join keeps only delivery rows with a matching DeliveryTypeMaster row, so
            // rows without one add no priced line.
            listDeliverydetails = _context.DeliveryDetails.Join(_context.DeliveryTypeMaster,
                c => c.DeliveryTypeId, a => a.DeliveryTypeId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (listDeliverydetails.Count > 0)
            {
                string strdeliverytype = "";
                if (listDeliverydetails[0].DeliveryType.DeliveryTypeName.ToString() != "")
                {
                    // Same label mapping as SendData; unknown names print in full.
                    switch (listDeliverydetails[0].DeliveryType.DeliveryTypeName.ToString())
                    {
                        case "Next Day Guaranteed Delivery before 1.00 PM (Charge £ 9.95)":
                            strdeliverytype = "1.00 PM Delivery ";
                            break;
                        case "Next Day Guaranteed Delivery before 9.00 AM (Charge £ 19.95)":
                            strdeliverytype = "9.00 AM Delivery ";
                            break;
                        case "Saturday Guaranteed Delivery before 1.00 PM (Charge £ 14.95)":
                            strdeliverytype = "1.00 PM Saturday Delivery ";
                            break;
                        case "Overseas Delivery by Royal Mail Airsure (Charge £ 15.00)":
                            strdeliverytype = "Overseas Delivery ";
                            break;
                        case "1st Class Recorded Post (Free of Charge)":
                            strdeliverytype = "1st Class Recorded Post ";
                            break;
                        default:
                            strdeliverytype = listDeliverydetails[0].DeliveryType.DeliveryTypeName.ToString();
                            break;
                    }
                    strSection = strSection + " 1 " + strdeliverytype + "  £" + Convert.ToDecimal(listDeliverydetails[0].DeliveryType.Price).ToString("0.00") + " \r\n";
                }
            }
            //********************************************Extra Items***********************************
            List<ExtraDetails> listExtraDetails;
            // Each extra whose item exists in the master table gets its own priced line.
            listExtraDetails = _context.ExtraDetails.Join(_context.ExtraItemMaster,
                c => c.ExtraItemId, a => a.ExtraItemId, (c, a) => new { c, a })
                .Where(x => x.c.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID))
                .Select(x => x.c).ToList();

            if (listExtraDetails.Count > 0)
            {
                for (int i = 0; i < listExtraDetails.Count; i++)
                {
                    if (listExtraDetails[i].ExtraItem.ExtraItemName != null)
                    {
                        strSection = strSection + " 1 " + listExtraDetails[i].ExtraItem.ExtraItemName.ToString() + "  £" + Convert.ToDecimal(listExtraDetails[i].ExtraItem.Price).ToString("0.00") + " \r\n";
                    }
                }

            }
            //********************************************End Extra Items***********************************
            List<AdditionalInformation> listAdditionalInformation;


            listAdditionalInformation = _context.AdditionalInformation
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            // Fax and email copies add fixed £4.95 lines when the first AdditionalInformation row
            // flags them.
            if (listAdditionalInformation.Count > 0)
            {
                if (Convert.ToBoolean(listAdditionalInformation[0].FaxRequired))
                {
                    strSection = strSection + " 1 Fax Required  £4.95 \r\n";
                }
                if (Convert.ToBoolean(listAdditionalInformation[0].EmailRequired))
                {
                    strSection = strSection + " 1 Email Required  £4.95 \r\n";
                }

            }
            strSection = strSection + "\r\n";
            // The total comes from the customer's stored TotalCost, or 0.00 when no customer row
            // survived the title join.
            strSection = strSection + "Grand Total= £" + Convert.ToDecimal(TotalCost).ToString("0.00") + "\r\n";
            //********************ADDITIONAL INFORMATION*************
            List<AdditionalInformation> listFeedback;
            listFeedback = _context.AdditionalInformation
                .Where(x => x.CustomerId == Convert.ToInt32(successDataRequestModel.activeContext.CustomerID)).ToList();
            strSection = strSection + "\r\n-------------------Additional Information/Feedback---------------------\r\n";
            // Feedback is printed only when the first row's Description is non-empty.
            if (listFeedback.Count > 0 && listFeedback[0].Description.ToString().Length != 0)
            {
                strSection = strSection + "Feedback: " + listFeedback[0].Description + "\r\n";
            }
            // The date is day-month-four-digit-year and the time is 24-hour, separated by five
            // spaces.
            strSection = strSection + "Order Date: " + System.DateTime.Now.ToString("dd-MM-yyyy") + "     " + System.DateTime.Now.ToString("HH:mm:ss") + "\r\n";
            // The order number is appended after all item steps so the letter can strip it back
            // out.
            sPayType = sPayType + " Order No: " + successDataRequestModel.activeContext.InvoiceNumber;
            // Both cases produce the same letter and differ only in the label appended to
            // sFeedbackInfo; any other method leaves the letter empty.
            switch (strPaymentMethod)
            {

                case "BANK":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    // The suffix removal and slash replacement turn "Payslips/P60 Order No: INV7"
                    // into "Thank you for ordering your Payslips and P60 from us,".
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering your " + sPayType.Replace(" Order No: " + successDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + " from us, \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + successDataRequestModel.activeContext.InvoiceNumber + "\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "your order will not be posted out to you until we have received the full payment\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Please quote this as a payment refrence number: " + successDataRequestModel.activeContext.InvoiceNumber + " to the \r\n";
                    // invTotal is formatted to two decimals, and Convert.ToDecimal makes a null
                    // value 0.00. It is the request's total, not TotalCost from the database.
                    strEmailNoSpecial = strEmailNoSpecial + "Bank staff and make a Cash payment of: £" + Convert.ToDecimal(successDataRequestModel.activeContext.invTotal).ToString("0.00") + " into our below mentioned Bank Account, \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Or you can use any of your Bank Account to Transfer amount of: £" + Convert.ToDecimal(successDataRequestModel.activeContext.invTotal).ToString("0.00") + " into our below mentioned Bank Account \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Please quote this as a payment refrence number: " + successDataRequestModel.activeContext.InvoiceNumber + " \r\n\r\n";

                    // The payment account details and contact lines are fixed text in the letter,
                    // not read from configuration.
                    strEmailNoSpecial = strEmailNoSpecial + "Bank Name: Barclays  \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Account Name: Example Company \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Account Number: 0000 0000 \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Sort Code: 00-00-00  \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Once you have made the payment into above metioned Bank Account then please let us know by calling us on: 0000 000 0000\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "or by sending us the email to: info@company.example so we can complete your order without any delay.\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thanks again for placing your order with us, www.company.example \r\n\r\n";
                    // With a leading space the company line reads "Payment Type:  Bank Order",
                    // with two spaces after the colon.
                    sFeedbackInfo = sFeedbackInfo + " Bank Order";
                    break;

                case "TELEPHONE BANK":
                    strEmailNoSpecial = "Dear " + strName + "\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thank you for ordering your " + sPayType.Replace(" Order No: " + successDataRequestModel.activeContext.InvoiceNumber, "").Replace("/", " and ") + " from us, \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "In all correspondants please quote your Order No: " + successDataRequestModel.activeContext.InvoiceNumber + "\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "your order will not be posted out to you until we have received the full payment\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Please quote this as a payment refrence number: " + successDataRequestModel.activeContext.InvoiceNumber + " to the \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Bank staff and make a Cash payment of: £" + Convert.ToDecimal(successDataRequestModel.activeContext.invTotal).ToString("0.00") + " into our below mentioned Bank Account, \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Or you can use any of your Bank Account to Transfer amount of: £" + Convert.ToDecimal(successDataRequestModel.activeContext.invTotal).ToString("0.00") + " into our below mentioned Bank Account \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Please quote this as a payment refrence number: " + successDataRequestModel.activeContext.InvoiceNumber + " \r\n\r\n";

                    strEmailNoSpecial = strEmailNoSpecial + "Bank Name: Barclays  \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Account Name: Example Company \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Account Number: 0000 0000 \r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Sort Code: 00-00-00  \r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Once you have made the payment into above metioned Bank Account then please let us know by calling us on: 0000 000 0000\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "or by sending us the email to: info@company.example so we can complete your order without any delay.\r\n\r\n";
                    strEmailNoSpecial = strEmailNoSpecial + "Thanks again for placing your order with us, www.company.example \r\n\r\n";
                    // No leading space here, so the line reads "Payment Type: Telephone Bank
                    // Order".
                    sFeedbackInfo = sFeedbackInfo + "Telephone Bank Order";
                    break;

                default:
                    break;
            }
            // The customer letter is followed by the summary without the order-number prefix.
            strEmailNoSpecial = strEmailNoSpecial + "\r\n" + strSection;

            // The company copy and the bank file both start with the order number and order-taker
            // lines.
            strSection = strOrderNo + strSection;

            // The file name is InvoiceNumber, underscore, customer email and ".txt" in
            // WebRootPath/_bankconfirmations. File.CreateText overwrites an existing file of the
            // same name, so a repeat order for the same invoice and email replaces it.
            string path;
            //writing Bank order confirmations
            if (strPaymentMethod.Equals("BANK"))
            {
                //The new file = "Order No" + cus_email
                path = System.IO.Path.Combine(_env.WebRootPath, "_bankconfirmations") + "\\" + System.IO.Path.GetFileName(successDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");

                // Create a file to write to.
                using (oSWBank = System.IO.File.CreateText(path))
                {
                    // The file holds the payment-type line, the prefixed summary and then the
                    // card-holder block; the card-holder block is the only part that is not also
                    // mailed.
                    oSWBank.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                }
                //Close file
                oSWBank.Close();
            }


            // Same path and contents as the BANK block; only the label inside sFeedbackInfo
            // differs.
            if (strPaymentMethod.Equals("TELEPHONE BANK"))
            {
                path = System.IO.Path.Combine(_env.WebRootPath, "_bankconfirmations") + "\\" + System.IO.Path.GetFileName(successDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + ".txt");


                // Create a file to write to.
                using (oSWBank = System.IO.File.CreateText(path))
                {
                    oSWBank.WriteLine(sFeedbackInfo + "\r\n" + strSection + strSectionPayment);
                }

                //Close file
                oSWBank.Close();

            }

            // False at this point, so the company mail is sent from the configured
            // sNoEmailAddress.
            bool bMainEmailinvalid = false;
            using SmtpClient oSmtpClient = new SmtpClient(_siteConfigurationSettings.Value.sSmtpHost, _siteConfigurationSettings.Value.iSmtpPort);


            /////////// ***************** Mail to company
            string strFromEmail;

            if (!bMainEmailinvalid)
                strFromEmail = _siteConfigurationSettings.Value.sNoEmailAddress.ToString();
            else
                strFromEmail = strEmail.ToString();


            using MailMessage oMailBank = new MailMessage(strFromEmail, _siteConfigurationSettings.Value.sCompanyEmailAddress.ToString());

            // The subject carries the item kinds and the order number, for example "P60 Order No:
            // INV7".
            oMailBank.Subject = sPayType;
            // For both bank methods the company body leaves out strSectionPayment; the card-holder
            // block appears only in the file written above.
            if (strPaymentMethod == "BANK" || strPaymentMethod == "TELEPHONE BANK")
                oMailBank.Body = sFeedbackInfo + "\r\n" + strSection;
            else
                oMailBank.Body = sFeedbackInfo + "\r\n" + strSection + strSectionPayment;
            if (strPaymentMethod == "BANK" || strPaymentMethod == "TELEPHONE BANK")
            {
                // Attaches the same invoice file name that SendData uses, built from
                // InvoiceNumber, strEmail and sFileExtension under WebRootPath/FolderName.
                Attachment invoiceAttachment = new Attachment(System.IO.Path.Combine(_env.WebRootPath, FolderName) + "\\" + System.IO.Path.GetFileName(successDataRequestModel.activeContext.InvoiceNumber + "_" + strEmail + sFileExtension));
                oMailBank.Attachments.Add(invoiceAttachment);
            }

            // The company mail goes first; if it throws, the file has already been written but the
            // customer is not mailed.
            oSmtpClient.Send(oMailBank);

            /////////// ***************** Mail to customer
            bMainEmailinvalid = true;

            // Same format check as SendData: '@' and '.' present and not first, with more than 7
            // characters.
            if ((strEmail != null) && (strEmail.ToString().IndexOf("@") > 0) && (strEmail.ToString().IndexOf(".") > 0) && (strEmail.ToString().Length > 7))
                bMainEmailinvalid = false;

            if (!bMainEmailinvalid)
            {
                using MailMessage oMailBankCustomer = new MailMessage(_siteConfigurationSettings.Value.sCompanyEmailAddress.ToString(), strEmail.ToString());
                oMailBankCustomer.Subject = sPayType;
                // The customer receives the payment-instruction letter followed by the order
                // summary.
                oMailBankCustomer.Body = strEmailNoSpecial;
                oSmtpClient.Send(oMailBankCustomer);
            }
            /////////// *****************End of Mail to customer            

            ///*************************** End of bank ***************************************

        }

        /// <summary>
        /// Nulls activeContext on the same request object and returns it. SuccessData then copies
        /// that null into the response, so it must be called only after every step that reads
        /// activeContext.
        /// </summary>
        private SuccessDataRequestModel ClearSession(SuccessDataRequestModel successDataRequestModel)
        {
            successDataRequestModel.activeContext = null;
            return successDataRequestModel;
        }
    }
}
