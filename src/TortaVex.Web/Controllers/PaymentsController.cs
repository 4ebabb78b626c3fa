/*
 * Exposes two POST endpoints that take card payments through an external payment gateway and
 * record each attempt as a card-details row. "submitpayments" validates the posted form field by
 * field and gathers every error into one HTML string. If all checks pass, it either sends a SALE
 * to the gateway or, when online payments are switched off or the second address line is QUATANEX,
 * only stores the details. A gateway reply that asks for 3-D Secure hands the ACS URL, PaREQ,
 * TermURL and cross reference back to the client. "paymentsdata" later receives the PaRES and
 * cross reference, completes authentication and writes the authorisation text onto the newest
 * stored row for that order. Within one request the methods share the controller's fields:
 * isValid, the per-field flags, the m_ 3-D Secure values and the form mode.
 */
using TortaVex.DataProviders;
using TortaVex.Web.Models;
using TortaVex.Models;
using Microsoft.AspNetCore.Mvc;
using MimeKit;
using Microsoft.Extensions.Configuration;
using ThePaymentGateway.PaymentSystem;
using Microsoft.Extensions.Options;
using MailKit.Net.Smtp;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Text.RegularExpressions;
using ThePaymentGateway.Common;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using TortaVex.Models.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System;
using System.Text;

namespace TortaVex.Web.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so these actions
    /// sit under api/payments.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PaymentsController : ControllerBase

    {
        #region Member Variables
        /// <summary>
        /// Holds the stage the last gateway reply moved the flow to; each branch of the result
        /// switches in both actions assigns it.
        /// </summary>
        private FORM_MODE m_fmFormMode;

        /// <summary>
        /// The 3-D Secure values below are filled only when SubmitPayments gets an
        /// authentication-required reply, and are then copied onto the response.
        /// </summary>
        protected internal string m_szPaREQ;
        protected internal string m_szTermURL;
        protected internal string m_szACSURL;
        protected internal string m_szCrossReference;
        /// <summary>
        /// PaymentsData fills both arrays with a placeholder followed by six years.
        /// </summary>
        public string[] arrExpiryYear;
        public string[] arrIssueYear;
        #endregion

        //Valid Form
        private readonly Renberel_TortavexContext _context;
        /// <summary>
        /// Receives raw SQL-fragment updates from PerformThreeDSecureAuthentication, plus the
        /// insert and update calls for card-details rows from SubmitCardDetails.
        /// </summary>
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;
        /// <summary>
        /// Read in SubmitPayments for ONLINE_CARD_PAYMENTS, which decides whether a valid form goes
        /// to the gateway or is only stored.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings; 

        /// <summary>
        /// Used on the card holder city before it is sent to the gateway; for example "Leeds2"
        /// becomes "Leeds". A null key is not handled here and goes straight to Regex.Replace.
        /// </summary>
        public static string RemoveDigits(string key)
        {
            return Regex.Replace(key, @"\d", "");
        }

        /// <summary>
        /// Returns false for null or empty input before the regex runs, so an empty address never
        /// counts as valid.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            string pattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
            Regex reg = new Regex(pattern);
            return !String.IsNullOrEmpty(email) && reg.IsMatch(email);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Brien becomes O''Brien. Null passes through as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Starts at 1 and is set to 0 by any failed check in SubmitPayments. After the form is
        /// validated, the same field is reused to mean that the gateway approved the sale.
        /// </summary>
        public int isValid = 1;

        /// <summary>
        /// Each flag is set to false by its matching check in SubmitPayments.
        /// </summary>
        public bool isCardNumberValid = true;
        public bool isSecurityCodeValid = true;
        public bool isExpiryDateValid = true;
        public bool isIssueNoValid = true;
        public bool isIssueDateValid = true;

        //End Valid Form
        public PaymentsController(IOptions<SiteConfigurationSettings> siteConfigurationSettings, Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider)
        {
            _siteConfigurationSettings= siteConfigurationSettings;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
        }

        /// <summary>
        /// Prepares data for the payment page and, when the client returns from the card issuer
        /// with a PaRES, finishes the 3-D Secure step.
        /// </summary>
        [HttpPost]
        [Route("paymentsdata")]
        public ActionResult<object> PaymentsData(PaymentsDataRequestModel paymentsDataRequestModel)
        {
            PaymentsDataResponseModel paymentsDataResponseModel = new PaymentsDataResponseModel();

            // The customer ID is stored as the context's InvoiceNumber, which later serves as the
            // fallback order reference when OrderNumber is empty.
            if (paymentsDataRequestModel.CustomerID != null)
            {
                paymentsDataRequestModel.activeContext.InvoiceNumber = paymentsDataRequestModel.CustomerID;
            }


            // The order number is echoed to the response and also stored in the context, which is
            // returned to the client at the end.
            if (paymentsDataRequestModel.OrderNumber != null)
            {
                paymentsDataResponseModel.OrderNumber = paymentsDataRequestModel.OrderNumber.ToString();
                paymentsDataRequestModel.activeContext.OrderNumber = paymentsDataRequestModel.OrderNumber.ToString();
            }



            // Slot 0 holds the placeholder that SubmitPayments treats as no year chosen. For
            // current year Y, expiry slots 1 to 6 hold Y to Y+5 and issue slots 1 to 6 hold Y-5 to
            // Y.
            arrExpiryYear = new String[7];
            arrIssueYear = new String[7];

            arrExpiryYear[0] = "[Year]";
            arrIssueYear[0] = "[Year]";

            arrExpiryYear[1] = DateTime.Today.Year.ToString();
            arrIssueYear[1] = Convert.ToString(DateTime.Today.Year - 5);


            // The loop fills slots 2 to 6; slot 1 was set above. At iIndex 1, expiry slot 2 gets
            // Y+1 and issue slot 2 gets Y-4.
            for (int iIndex = 1; iIndex < 6; iIndex++)
            {
                arrExpiryYear[iIndex + 1] = Convert.ToString(DateTime.Today.Year + iIndex);
                arrIssueYear[iIndex + 1] = Convert.ToString(DateTime.Today.Year - 5 + iIndex);
            }

            List<CardTypeMaster> arrCardTypes;

            // Loads every row of the card type table for the card type selector.
            arrCardTypes = _context.CardTypeMaster.ToList();
            paymentsDataResponseModel.CardTypes = arrCardTypes;


            // Authentication runs only when both values arrived; otherwise the response carries
            // just the order number, card types and context.
            if (paymentsDataRequestModel.PaRES != null && paymentsDataRequestModel.CrossReference != null)
            { 
                PerformThreeDSecureAuthentication(paymentsDataRequestModel.PaRES, paymentsDataRequestModel.CrossReference , paymentsDataRequestModel, paymentsDataResponseModel);
            }


            // The context, possibly changed during authentication (sReference, PaymentMethod), is
            // sent back so the client can keep it for the next call.
            paymentsDataResponseModel.activeContext = paymentsDataRequestModel.activeContext;
            return Ok(paymentsDataResponseModel);


        }

        /// <summary>
        /// Sends the issuer's PaRES and the earlier cross reference to the gateway and maps the
        /// reply onto the response. On SUCCESS it updates the stored row and builds the redirect;
        /// in every other case it returns the message as lblError.
        /// </summary>
        private void PerformThreeDSecureAuthentication(string szPaRES, string szCrossReference, PaymentsDataRequestModel paymentsDataRequestModel, 
            PaymentsDataResponseModel paymentsDataResponseModel)
        {
            string lblError = null;
            bool trnSuccess = false;
            string previousStatusDetail = null;
            bool showPreviousStatus = false;

            RequestGatewayEntryPointList gatewayEntryPoints = new RequestGatewayEntryPointList();
            // The three gateway hosts are built from one configured domain and listed with the
            // numeric values 100, 200 and 300, which are passed to the gateway library as given.
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw1." + GlobalSiteSettings.PaymentProcessorFullDomain, 100, 2));
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw2." + GlobalSiteSettings.PaymentProcessorFullDomain, 200, 2));
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw3." + GlobalSiteSettings.PaymentProcessorFullDomain, 300, 2));


            // Browser details are null because, as the inline note says, this call is not made
            // from the cardholder's browser.
            ThreeDSecureAuthentication transaction = new ThreeDSecureAuthentication(
                gatewayEntryPoints, // The entry points for submission to payment system
                new MerchantDetails(
                GlobalSiteSettings.MerchantID, // The merchant's ID
                GlobalSiteSettings.Password // Merchant's password
            ),
                new ThreeDSecureInputData(
                szCrossReference, // Cross reference from the 3DS transaction
                szPaRES // PARes message from authenticating card issuer
            ),
                null // we do not specify browser information here as the cardholder has not returned here via their browser from the ACS
            );


            GatewayOutput gatewayOutput = null;
            TransactionOutputMessage transactionOutputMessage = null;

            // A false return means the gateway could not be reached; lblError is then the only
            // result set, and no row is updated and no redirect is built.
            if (!transaction.ProcessTransaction(out gatewayOutput, out transactionOutputMessage))
            {
                lblError = "Couldn't communicate with payment gateway";
                trnSuccess = true;
                paymentsDataResponseModel.lblError = lblError;
            }
            else
            {

                Boolean isSuccessPage = false;
                switch (gatewayOutput.StatusCode)
                {
                    case GatewayOutput.SUCCESS:   //Authentitcated 
                        trnSuccess = true;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        lblError = gatewayOutput.Message;
                        isSuccessPage = true;
                        break;

                    case 5:  //Not Authentitcated
                        trnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        lblError = gatewayOutput.Message;
                        break;

                    // On a duplicate, success follows the earlier transaction's status code, so
                    // PreviousTransactionResult must be present on this reply.
                    case GatewayOutput.DUPLICATE_TRANSACTION:
                        m_fmFormMode = FORM_MODE.RESULTS;
                        lblError = gatewayOutput.Message;
                        if (gatewayOutput.PreviousTransactionResult.StatusCode.Value == GatewayOutput.SUCCESS)
                        {
                            trnSuccess = true;
                        }
                        else
                        {
                            trnSuccess = false;
                        }
                        previousStatusDetail = gatewayOutput.PreviousTransactionResult.Message;
                        showPreviousStatus = true;
                        break;

                    // The gateway's individual messages are appended to its main message as an
                    // HTML list. For example, Message "Invalid" with errors a and b gives
                    // "Invalid<br /><ul><li>a</li><li>b</li></ul>".
                    case GatewayOutput.TRANSACTION_VALIDATION_FAILURE:     // Error condition...
                        trnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        StringBuilder errMessage = new StringBuilder();

                        if (gatewayOutput.ErrorMessages.Count > 0)
                        {
                            errMessage.Append("<br /><ul>");
                            for (int nLoop = 0; nLoop < gatewayOutput.ErrorMessages.Count; nLoop++)
                            {
                                errMessage.AppendFormat("<li>{0}</li>", gatewayOutput.ErrorMessages[nLoop]);
                            }
                            errMessage.Append("</ul>");
                        }


                        lblError = gatewayOutput.Message + errMessage.ToString();
                        break;


                    default:  // Fallback for other responses
                        trnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        lblError = gatewayOutput.Message;
                        break;


                }

                // Only the SUCCESS case sets isSuccessPage, so a duplicate whose earlier result
                // succeeded still ends in the else branch and returns its message as lblError.
                if (isSuccessPage)
                {
                    // The context keeps the full gateway message, while the row receives it with
                    // "AuthCode: " removed; for example "AuthCode: 123456" is stored as "123456".
                    paymentsDataRequestModel.activeContext.sReference = lblError;
                    if (lblError.Contains("AuthCode: "))
                        lblError = lblError.Replace("AuthCode: ", string.Empty);

                    // Builds raw SQL fragments for UpdateData. The condition selects the
                    // CardDetailsTO row with the latest OrderDate for the order number, or for the
                    // invoice number when OrderNumber is null. Each value is quoted through
                    // EscapeSqlLiteral.
                    string tableName = " CardDetailsTO ";
                    string conditionExpression = "";
                    if (paymentsDataRequestModel.OrderNumber != null)
                        conditionExpression = " CardDetailsToId IN (SELECT CardDetailsToId FROM CardDetailsTO WHERE OrderNumber = '" + EscapeSqlLiteral(paymentsDataRequestModel.OrderNumber.ToString())+"' ORDER BY [OrderDate] desc LIMIT 1) ";
                        else
                        conditionExpression = " CardDetailsToId IN (SELECT CardDetailsToId FROM CardDetailsTO WHERE OrderNumber = '" + EscapeSqlLiteral(paymentsDataRequestModel.activeContext.InvoiceNumber.ToString()) + "' ORDER BY [OrderDate] desc LIMIT 1) ";
                        string updateParameters = " TransactionNumber = '" + EscapeSqlLiteral(lblError) + "'";
                    _orderPayslipsDataProvider.UpdateData(conditionExpression, updateParameters, tableName);
                    // PaymentMethod defaults to CARD only when the client sent none.
                    if (paymentsDataRequestModel.activeContext.PaymentMethod == null)
                    {
                        paymentsDataRequestModel.activeContext.PaymentMethod = "CARD";

                    }
                    // Only an empty string selects the invoice-based reference; a null OrderNumber
                    // takes the first branch. The fallback turns every "ZN" into "PN", so
                    // "ZN123456" becomes "PN123456".
                    if (paymentsDataRequestModel.OrderNumber != "")
                    {
                        paymentsDataResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsDataRequestModel.OrderNumber + "&email=" + paymentsDataRequestModel.email;
                    }
                    else
                    {
                        paymentsDataResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsDataRequestModel.activeContext.InvoiceNumber.ToString().Replace("ZN", "PN") + "&email=" + paymentsDataRequestModel.email;
                    }

                }
                else
                {
                    paymentsDataResponseModel.lblError= lblError;
                }

            }


        }


        /// <summary>
        /// Validates the payment form, then charges the card online or stores it offline. The
        /// response carries either a redirect URL, 3-D Secure data for the client to post to the
        /// issuer, or an HTML error string.
        /// </summary>
        [HttpPost]
        [Route("submitpayments")]
        public ActionResult<object> SubmitPayments(PaymentsRequestModel paymentsRequestModel)
        {
            PaymentsResponseModel paymentsResponseModel = new PaymentsResponseModel();
            bool cardNumberValid = false;
            // Every failed check appends its own line, so the client sees all problems at once
            // rather than only the first.
            paymentsResponseModel.lblError = "";

            #region "Full Validation"
            // An order number must be 8 characters long, start with ZN, RQ, AP, MD or KG (in any
            // case), contain no space, and leave exactly six digits once the prefix letters are
            // removed.
            if (!string.IsNullOrEmpty(paymentsRequestModel.OrderNumber))
            {
                if ((!paymentsRequestModel.OrderNumber.ToUpper().StartsWith("ZN") && !paymentsRequestModel.OrderNumber.ToUpper().StartsWith("RQ") && !paymentsRequestModel.OrderNumber.ToUpper().StartsWith("AP")
                    && !paymentsRequestModel.OrderNumber.ToUpper().StartsWith("MD") && !paymentsRequestModel.OrderNumber.ToUpper().StartsWith("KG")) || paymentsRequestModel.OrderNumber.Length != 8)
                {
                    isValid = 0;
                    paymentsResponseModel.lblError += "* Please enter Valid Order Number !<br>";
                }
                else if (paymentsRequestModel.OrderNumber.Contains(" "))
                {
                    isValid = 0;
                    paymentsResponseModel.lblError += "* Please enter Valid Order Number !<br>";
                }
                else
                {
                    // Each of these letters is removed one by one wherever it appears, not just
                    // the leading pair. "zn123456" becomes "123456" and passes, but "ZNA23456"
                    // loses the A as well, leaves five characters, and fails.
                    string orderNumberPrefixes = "ZNRQAPMDKG";
                    string orderNumberDigits = paymentsRequestModel.OrderNumber.ToUpper();
                    foreach (char item in orderNumberPrefixes)
                    {
                        orderNumberDigits = orderNumberDigits.Replace(item.ToString(), string.Empty);
                    }

                    if (orderNumberDigits.Length != 6)
                    {
                        isValid = 0;
                        paymentsResponseModel.lblError += "* Please enter Valid Order Number !<br>";
                    }
                    else
                    {

                        // The loop stops at the first non-digit so the message is added only once.
                        foreach (char c in orderNumberDigits)
                        {
                            if (!char.IsDigit(c))
                            {
                                isValid = 0;
                                paymentsResponseModel.lblError += "* Please enter Valid Order Number !<br>";
                                break;
                            }
                        }

                    }
                }


            }
            else
            {
                // A missing order number gets its own message, distinct from the format error
                // above.
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter Previous Order Number !<br>";
            }

            //CARD TYPE
            if (paymentsRequestModel.CardTypeId <= 0)
            {
                // A CardTypeId of zero or less means no card type was chosen.
                isValid = 0;
                paymentsResponseModel.lblError += "* Please select Card Type !<br>";
            }

            //CARD HOLDER NAME
            if (string.IsNullOrEmpty(paymentsRequestModel.CardHolderName))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter a Card Holder Name !<br>";
            }
  

            //CARD HOLDER ADDRESS
            if (string.IsNullOrEmpty(paymentsRequestModel.CardHolderAddress))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter a Card Holder Address !<br>";
            }

            //CARD HOLDER CITY
            if (string.IsNullOrEmpty(paymentsRequestModel.CardHolderCity))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter a Card Holder City !<br>";
            }

            //CARD HOLDER POST CODE
            if (string.IsNullOrEmpty(paymentsRequestModel.CardHolderPostCode))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter a Post Code !<br>";
            }

            // Email must not be null here. An empty string skips the format check, so the address
            // is optional but must be well formed when given.
            if (!paymentsRequestModel.Email.Equals(""))
            {
                if (!IsValidEmail(paymentsRequestModel.Email))
                {
                    isValid = 0;
                    paymentsResponseModel.lblError += "* Please enter a valid email !<br>";
                }
            }

            //ORDER TAKEN BY
            if (string.IsNullOrEmpty(paymentsRequestModel.OrderTakenBy))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter your name in Payment Made By box !<br>";
            }



            // A card number must be 14 to 20 characters long, contain no space, dot, plus or minus
            // sign, and parse as a double. A 16-digit number passes all of these tests.
            if (!string.IsNullOrEmpty(paymentsRequestModel.CardNumber))
            {
                if (!paymentsRequestModel.CardNumber.Equals("") && (paymentsRequestModel.CardNumber.Length > 13) && (paymentsRequestModel.CardNumber.Length < 21) && !paymentsRequestModel.CardNumber.Contains(" ")
                 && !paymentsRequestModel.CardNumber.Contains(".") && !paymentsRequestModel.CardNumber.Contains("+") && !paymentsRequestModel.CardNumber.Contains("-"))
                {
                    try
                    {
                        double.Parse(paymentsRequestModel.CardNumber);
                        cardNumberValid = true;
                        isCardNumberValid = true;
                    }
                    catch (Exception)
                    {
                        cardNumberValid = false;
                        isCardNumberValid = false;
                    }
                }
            }


            // cardNumberValid becomes true only on a successful parse, so a missing, too short or
            // too long number also ends up here.
            if (!cardNumberValid)
            {
                isValid = 0;
                isCardNumberValid = false;
                paymentsResponseModel.lblError += "* Please enter a valid Card Number !<br>";
            }

            //EXPIRY DATE

            //EXPIRY MONTH
            if (string.IsNullOrEmpty(paymentsRequestModel.ExpiryMonth))
            {
                isValid = 0;
                isExpiryDateValid = false;
                paymentsResponseModel.lblError += "* Please select Expiry Month !<br>";
            }

            //EXPIRY YEAR
            if (string.IsNullOrEmpty(paymentsRequestModel.ExpiryYear) || paymentsRequestModel.ExpiryYear.Equals("[Year]"))
            {
                isValid = 0;
                isExpiryDateValid = false;
                paymentsResponseModel.lblError += "* Please select Expiry Year !<br>";
            }


            // Both parts must be numeric strings, because Convert.ToInt32 throws on anything else
            // and nothing here catches it.
            if (!string.IsNullOrEmpty(paymentsRequestModel.ExpiryYear) && !paymentsRequestModel.ExpiryYear.Equals("[Year]"))
            {
                if (!string.IsNullOrEmpty(paymentsRequestModel.ExpiryMonth))
                {
                    // The card is treated as valid through the last day of its expiry month. For
                    // March of some year, expDate is the 31st at midnight. Later that same day the
                    // difference is under one day, and Days truncates it to 0, so the date is
                    // accepted. On 1 April at 10:00 the difference is -1 day 10 hours, Days is -1,
                    // and the date is rejected.
                    int daysInMonth = DateTime.DaysInMonth(Convert.ToInt32(paymentsRequestModel.ExpiryYear), Convert.ToInt32(paymentsRequestModel.ExpiryMonth));
                    DateTime expDate = new DateTime(Convert.ToInt32(paymentsRequestModel.ExpiryYear), Convert.ToInt32(paymentsRequestModel.ExpiryMonth), daysInMonth);
                    if (expDate.Subtract(DateTime.Now).Days < 0)
                    {
                        isValid = 0;
                        isExpiryDateValid = false;
                        paymentsResponseModel.lblError += "* Please select valid Expiry Month, Expiry Year !<br>";
                    }
                }
            }




            // SecurityCode must not be null. It must be exactly three characters long and parse as
            // an int.
            if (paymentsRequestModel.SecurityCode.Length != 3)
            {
                isValid = 0;
                isSecurityCodeValid = false;
                paymentsResponseModel.lblError += "* Please enter a valid Security Code !<br>";
            }
            else
            {
                try
                {
                    int.Parse(paymentsRequestModel.SecurityCode);
                }
                catch (Exception)
                {
                    isSecurityCodeValid = false;
                    isValid = 0;
                    paymentsResponseModel.lblError += "* Please enter a valid Security Code !<br>";
                }
            }




            if (string.IsNullOrEmpty(paymentsRequestModel.Amount))
            {
                isValid = 0;
                paymentsResponseModel.lblError += "* Please enter Amount !<br>";
            }
            else
            {
                try
                {
                    decimal.Parse(paymentsRequestModel.Amount);
                }
                catch (Exception)
                {
                    isValid = 0;
                    paymentsResponseModel.lblError += "* Please enter a valid Amount !<br>";
                }
            }

            // Only these three card types need an issue month and year, matching the issue date
            // passed to the gateway further down. The "[Month]" and "[Year]" placeholders count as
            // missing.
            if (paymentsRequestModel.CardType == "Switch" || paymentsRequestModel.CardType == "Maestro" || paymentsRequestModel.CardType == "Solo")
            {

                if (paymentsRequestModel.IssueMonth.Equals("") || paymentsRequestModel.IssueMonth.Equals("[Month]"))
                {
                    isValid = 0;
                    isIssueDateValid = false;
                    paymentsResponseModel.lblError += "* Please select Issue Month  !<br>";
                }

                if (paymentsRequestModel.IssueYear.Equals("") || paymentsRequestModel.IssueYear.Equals("[Year]"))
                {
                    isValid = 0;
                    isIssueDateValid = false;
                    paymentsResponseModel.lblError += "* Please select Issue Year  !<br>";
                }
            }




            // The closing tag is always appended, so lblError is never empty after validation,
            // even when every check passed.
            paymentsResponseModel.lblError += "</ul>";
            #endregion

            // Nothing is sent or stored unless every check above left isValid at 1.
            if (isValid == 1)
            {
                // When CardHolderAddress2 is QUATANEX or online card payments are switched off,
                // the card details are stored without being processed online.

                bool onlineCardPayments = true;

                try
                {

                    // Setting text "False" (any case) turns online processing off. A missing or
                    // unparseable value lands in the empty catch and leaves the default of true.
                    onlineCardPayments = Convert.ToBoolean(_siteConfigurationSettings.Value.ONLINE_CARD_PAYMENTS.ToString());
                }
                catch
                {

                }

                // The address check is an exact, case-sensitive match; any other value, or an
                // empty one, goes to the gateway when online payments are on.
                if ((string.IsNullOrEmpty(paymentsRequestModel.CardHolderAddress2) || !paymentsRequestModel.CardHolderAddress2.Equals("QUATANEX")) && onlineCardPayments)
                {
                    string lblErrorVal = null;
                    bool trnSuccess = false;
                    string previousStatusDetail = null;
                    bool showPreviousStatus = false;

                    RequestGatewayEntryPointList gatewayEntryPoints = new RequestGatewayEntryPointList();
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw1." + GlobalSiteSettings.PaymentProcessorFullDomain, 100, 2));
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw2." + GlobalSiteSettings.PaymentProcessorFullDomain, 200, 2));
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw3." + GlobalSiteSettings.PaymentProcessorFullDomain, 300, 2));

                    // The amount becomes minor units by multiplying by 100 and rounding to an int,
                    // so "12.50" becomes 1250. Expiry and issue years are sent as their last two
                    // characters, so a four-digit year is expected. The issue date is sent only
                    // for Switch, Maestro and Solo. The city is sent with its digits removed, and
                    // the customer IP comes from the connection.
                    CardDetailsTransaction transaction = new CardDetailsTransaction(

                        gatewayEntryPoints, // The entry points for submission to payment system
                        new MerchantDetails(
                            GlobalSiteSettings.MerchantID, // The merchant's ID
                            GlobalSiteSettings.Password // Merchant's password
                   ),

                        new TransactionDetails(
                            TRANSACTION_TYPE.SALE, // The type of transaction to carry out
                            new NullableInt(Convert.ToInt32(Convert.ToDouble(paymentsRequestModel.Amount) * 100)), // The amount comes from the amount parameter we receive, converted into minor units
                            new NullableInt(826), // Sterling GBP, change as necessary
                            "Payment No: " + (string.IsNullOrEmpty(paymentsRequestModel.OrderNumber) ? paymentsRequestModel.activeContext.InvoiceNumber.ToString(): paymentsRequestModel.OrderNumber.ToString()), // Order description to pass to the payment provider

                            string.Empty,
                            new TransactionControl(new NullableBool(true), new NullableBool(true), new NullableBool(true), new NullableBool(true), new NullableInt(60), null, null, null, null, null, null), // We could pass any control data we wanted here and omit individual properties if necessary.

                            new ThreeDSecureBrowserDetails(
                                new NullableInt(0), // Do not use javascript
                                " */*",
                                HttpContext.Request.Headers["User-Agent"]
                            )
                        ),
                        new ThePaymentGateway.PaymentSystem.CardDetails(
                            paymentsRequestModel.CardHolderName,

                        paymentsRequestModel.CardNumber.ToString(),
                            new CreditCardDate(
                                new NullableInt(Convert.ToInt32(paymentsRequestModel.ExpiryMonth)),
                                new NullableInt(Convert.ToInt32(paymentsRequestModel.ExpiryYear.Substring(2, 2)))
                            ),
                            (paymentsRequestModel.CardType == "Switch" || paymentsRequestModel.CardType == "Maestro" || paymentsRequestModel.CardType == "Solo") ?
                            new CreditCardDate(
                                new NullableInt(Convert.ToInt32(paymentsRequestModel.IssueMonth)),
                                new NullableInt(Convert.ToInt32(paymentsRequestModel.IssueYear.Substring(2, 2)))
                            ) : null,

                            paymentsRequestModel.CardIssue,

                        paymentsRequestModel.SecurityCode.ToString()
                        ),
                        new CustomerDetails(
                            new AddressDetails(
                                paymentsRequestModel.CardHolderAddress,

                                paymentsRequestModel.CardHolderAddress2,

                                string.Empty,

                                string.Empty,

                                RemoveDigits(paymentsRequestModel.CardHolderCity),

                                string.Empty,
                                paymentsRequestModel.CardHolderPostCode,

                                null
                            ),
                        "N/A", // Telephone Number
                        "N/A", // Fax Number
                            HttpContext.Connection.RemoteIpAddress.ToString() // customer IP Address
                        ),
                        null
                    );






                    // Both outputs are filled by ProcessTransaction; transactionOutputMessage
                    // supplies the 3-D Secure data and the cross reference.
                    GatewayOutput gatewayOutput = null;
                    TransactionOutputMessage transactionOutputMessage = null;

                    // No response from any gateway host leaves isValid at 0, so only the message
                    // below reaches the client.
                    if (!transaction.ProcessTransaction(out gatewayOutput, out transactionOutputMessage))
                    {
                        lblErrorVal = "Couldn't communicate with payment gateway";
                        trnSuccess = false;
                        isValid = 0;
                    }
                    else
                    {

                        // From here on, isValid means "approved by the gateway": only the SUCCESS
                        // case sets it back to 1.
                        isValid = 0;
                        switch (gatewayOutput.StatusCode)
                        {
                            case GatewayOutput.SUCCESS:   //Authentitcated 

                                trnSuccess = true;
                                m_fmFormMode = FORM_MODE.RESULTS;
                                lblErrorVal = gatewayOutput.Message;
                                isValid = 1;
                                break;

                            // The client must post PaREQ to the ACS URL with TermURL as the return
                            // address. TermURL carries the invoice number, order number and email
                            // as query values. The cross reference is needed later, when
                            // PaymentsData completes authentication.
                            case GatewayOutput.THREE_D_SECURE_AUTHENTICATION_REQUIRED:  //3DSEcure authentication

                                m_fmFormMode = FORM_MODE.THREE_D_SECURE;

                                m_szTermURL = GlobalSiteSettings.SiteSecureBaseURL + "/ThreeDSecureLandingPagePayments.aspx?" + "CustomerID=" + paymentsRequestModel.activeContext.InvoiceNumber + "&OrderNumber=" + paymentsRequestModel.OrderNumber + "&email=" + paymentsRequestModel.Email;

                                m_szPaREQ = transactionOutputMessage.ThreeDSecureOutputData.PaREQ;
                                m_szACSURL = transactionOutputMessage.ThreeDSecureOutputData.ACSURL;
                                m_szCrossReference = transactionOutputMessage.CrossReference;
                                paymentsResponseModel.ACSURL = m_szACSURL;
                                paymentsResponseModel.PaREQ = m_szPaREQ;
                                paymentsResponseModel.TermURL = m_szTermURL;
                                paymentsResponseModel.CrossReference = m_szCrossReference;

                                // The gateway's message becomes the stored TransactionNumber for
                                // this pending row. SubmitCardDetails decides between insert and
                                // update by matching rows against a fixed TransactionNumber text.
                                paymentsRequestModel.activeContext.sReference = gatewayOutput.Message;

                                SubmitCardDetails(paymentsRequestModel, paymentsResponseModel);

                                // Keeping isValid at 0 skips the redirect and sends control to the
                                // else branch below, where lblError is set to lblErrorVal, which
                                // is still null on this path.
                                isValid = 0;
                                break;


                            case 5:  //Not Authentitcated
                                trnSuccess = false;
                                m_fmFormMode = FORM_MODE.RESULTS;
                                lblErrorVal = gatewayOutput.Message;
                                break;

                            case GatewayOutput.DUPLICATE_TRANSACTION:
                                m_fmFormMode = FORM_MODE.RESULTS;
                                lblErrorVal = gatewayOutput.Message;
                                if (gatewayOutput.PreviousTransactionResult.StatusCode.Value == GatewayOutput.SUCCESS)
                                {
                                    trnSuccess = true;
                                }
                                else
                                {
                                    trnSuccess = false;
                                }
                                previousStatusDetail = gatewayOutput.PreviousTransactionResult.Message;
                                showPreviousStatus = true;

                                break;

                            // Unlike the other failures, this one sets the mode back to the
                            // payment form and lists each validation message from the gateway.
                            case GatewayOutput.TRANSACTION_VALIDATION_FAILURE:     // Error condition...
                                trnSuccess = false;
                                m_fmFormMode = FORM_MODE.PAYMENT_FORM;
                                StringBuilder errMessage = new StringBuilder();

                                if (gatewayOutput.ErrorMessages.Count > 0)
                                {
                                    errMessage.Append("<br /><ul>");
                                    for (int nLoop = 0; nLoop < gatewayOutput.ErrorMessages.Count; nLoop++)
                                    {
                                        errMessage.AppendFormat("<li>{0}</li>", gatewayOutput.ErrorMessages[nLoop]);
                                    }
                                    errMessage.Append("</ul>");
                                }
                                lblErrorVal = gatewayOutput.Message + errMessage.ToString();
                                break;


                            default:  // Fallback for other responses
                                trnSuccess = false;
                                m_fmFormMode = FORM_MODE.PAYMENT_FORM;
                                lblErrorVal = gatewayOutput.Message;
                                break;


                        }
                    }

                    // Reached only after a SUCCESS reply. The row is saved before the redirect is
                    // built.
                    if (isValid == 1)
                    {
                        paymentsRequestModel.activeContext.sReference = gatewayOutput.Message;
                        if (lblErrorVal.Contains("AuthCode: "))
                            lblErrorVal = lblErrorVal.Replace("AuthCode: ", string.Empty);
                        // This assignment replaces the one two lines up, so the stored
                        // TransactionNumber is the message without "AuthCode: "; for example
                        // "AuthCode: 123456" becomes "123456".
                        paymentsRequestModel.activeContext.sReference = lblErrorVal;
                        SubmitCardDetails(paymentsRequestModel, paymentsResponseModel);

                        if (paymentsRequestModel.activeContext.PaymentMethod == null)
                        {
                            paymentsRequestModel.activeContext.PaymentMethod = "CARD";

                        }


                        // As in PaymentsData, only an empty OrderNumber switches to the invoice
                        // number with "ZN" replaced by "PN".
                        if (paymentsRequestModel.OrderNumber != "")
                        {
                            paymentsResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsRequestModel.OrderNumber + "&email=" + paymentsRequestModel.Email;
                        }
                        else
                        {
                            paymentsResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsRequestModel.activeContext.InvoiceNumber.ToString().Replace("ZN", "PN") + "&email=" + paymentsRequestModel.Email;
                        }



                    }
                    else
                    {
                        // On every gateway path except SUCCESS, the response's error text is
                        // replaced by the gateway outcome, which drops the validation text built
                        // earlier.
                        paymentsResponseModel.lblError = lblErrorVal;

                    }
                }
                else
                {
                    // Offline path: no gateway call is made, and the row is stored with this fixed
                    // reference in place of a gateway reference.
                    paymentsRequestModel.activeContext.sReference = "99999999";
                    SubmitCardDetails(paymentsRequestModel, paymentsResponseModel);

                    if (paymentsRequestModel.activeContext.PaymentMethod == null)
                    {
                        paymentsRequestModel.activeContext.PaymentMethod = "CARD";

                    }


                    if (paymentsRequestModel.OrderNumber != "")
                    {
                        paymentsResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsRequestModel.OrderNumber + "&email=" + paymentsRequestModel.Email;
                    }
                    else
                    {
                        paymentsResponseModel.redirectUrl = "SuccessPayment?OrderNumber=" + paymentsRequestModel.activeContext.InvoiceNumber.ToString().Replace("ZN", "PN") + "&email=" + paymentsRequestModel.Email;
                    }

                }
            }




            // The context, possibly updated with sReference and PaymentMethod, is returned so the
            // client can send it back on the next call.
            paymentsResponseModel.activeContext = paymentsRequestModel.activeContext;
            return Ok(paymentsResponseModel);
        }



        /// <summary>
        /// Writes the request's card details through the data provider. It inserts a new row unless
        /// rows already exist for this OrderNumber whose TransactionNumber is "Issuer
        /// authentication required", in which case it calls the update method instead. The caller
        /// must set activeContext.sReference first, because it becomes TransactionNumber.
        /// </summary>
        protected void SubmitCardDetails(PaymentsRequestModel paymentsRequestModel, PaymentsResponseModel paymentsResponseModel)
        {
            List<CardDetailsTo> objCardDetailsTos;

            // The list is sorted newest first, but only its count is used to choose between insert
            // and update.
            objCardDetailsTos = _context.CardDetailsTo.Where(x => x.OrderNumber == paymentsRequestModel.OrderNumber && x.TransactionNumber == "Issuer authentication required").OrderByDescending(x => x.OrderDate).ToList();
            if (objCardDetailsTos.Count == 0)
            {
                InsertCardDetailsTO objInsertCardDetailsTO = new InsertCardDetailsTO();

                // Each numeric field is converted with Convert, which throws on text that is not
                // numeric; SubmitPayments has already checked the expiry fields and the amount.
                objInsertCardDetailsTO.CardTypeID = Convert.ToInt16(paymentsRequestModel.CardTypeId);
                objInsertCardDetailsTO.FullName = paymentsRequestModel.CardHolderName;
                objInsertCardDetailsTO.Address1 = paymentsRequestModel.CardHolderAddress;
                objInsertCardDetailsTO.Address2 = paymentsRequestModel.CardHolderAddress2;
                objInsertCardDetailsTO.City = paymentsRequestModel.CardHolderCity;

                objInsertCardDetailsTO.Postcode = paymentsRequestModel.CardHolderPostCode;
                objInsertCardDetailsTO.CardNumber = paymentsRequestModel.CardNumber.ToString();
                objInsertCardDetailsTO.ExpiryMonth = Convert.ToInt16(paymentsRequestModel.ExpiryMonth);
                // The insert path widens the year to Int64, while the update path below uses
                // Int16; a four-digit year fits either.
                objInsertCardDetailsTO.ExpiryYear = Convert.ToInt64(paymentsRequestModel.ExpiryYear);

                objInsertCardDetailsTO.Email = paymentsRequestModel.Email;

                // The security code from the request is not stored; the column always receives the
                // text NC.
                objInsertCardDetailsTO.SecurityCode = "NC";


                objInsertCardDetailsTO.TotalPrice = Convert.ToDouble(paymentsRequestModel.Amount);
                // An empty issue number is stored as 0; any other text must convert to a short.
                if (paymentsRequestModel.CardIssue == "")
                    objInsertCardDetailsTO.IssueNumber = 0;
                else
                    objInsertCardDetailsTO.IssueNumber = Convert.ToInt16(paymentsRequestModel.CardIssue);

                // A month that is not numeric or not positive, such as the "[Month]" placeholder,
                // is stored as 0.
                if (!int.TryParse(paymentsRequestModel.IssueMonth, out int issueMonth) || issueMonth <= 0)
                {
                    objInsertCardDetailsTO.IssueMonth = 0;
                }
                else
                {
                    objInsertCardDetailsTO.IssueMonth = Convert.ToInt16(paymentsRequestModel.IssueMonth);
                }


                // The same rule applies to the issue year: "[Year]" or an empty value is stored as
                // 0.
                if (!int.TryParse(paymentsRequestModel.IssueYear, out int issueYear) || issueYear <= 0)
                {
                    objInsertCardDetailsTO.IssueYear = 0;
                }
                else
                {
                    objInsertCardDetailsTO.IssueYear = Convert.ToInt32(paymentsRequestModel.IssueYear);
                }

                // sReference holds the gateway message, the authorisation text without "AuthCode:
                // ", or the offline reference, depending on which caller path ran.
                objInsertCardDetailsTO.TransactionNumber = paymentsRequestModel.activeContext.sReference.ToString();


                // A non-empty order number is copied onto the new row before the insert.
                if (paymentsRequestModel.OrderNumber != "")
                {
                    objInsertCardDetailsTO.OrderNumber = paymentsRequestModel.OrderNumber;
                    _orderPayslipsDataProvider.InsertCardDetailsTO(objInsertCardDetailsTO);
                }
                else
                {
                    paymentsRequestModel.OrderNumber = paymentsRequestModel.activeContext.InvoiceNumber.ToString().Replace("ZN", "PN");
                    _orderPayslipsDataProvider.InsertCardDetailsTO(objInsertCardDetailsTO);
                }


            }
            else
            {
                // Update path: the fields are filled the same way as for an insert, except that
                // the expiry year is an Int16 and OrderTakenBy is also set.
                InsertCardDetailsTO objInsertCardDetailsTO = new InsertCardDetailsTO();

                objInsertCardDetailsTO.CardTypeID = Convert.ToInt16(paymentsRequestModel.CardTypeId);
                objInsertCardDetailsTO.FullName = paymentsRequestModel.CardHolderName;
                objInsertCardDetailsTO.Address1 = paymentsRequestModel.CardHolderAddress;
                objInsertCardDetailsTO.Address2 = paymentsRequestModel.CardHolderAddress2;
                objInsertCardDetailsTO.City = paymentsRequestModel.CardHolderCity;

                objInsertCardDetailsTO.Postcode = paymentsRequestModel.CardHolderPostCode;
                objInsertCardDetailsTO.CardNumber = paymentsRequestModel.CardNumber.ToString();
                objInsertCardDetailsTO.ExpiryMonth = Convert.ToInt16(paymentsRequestModel.ExpiryMonth);
                // Converted to Int16 here, where the insert path uses Int64.
                objInsertCardDetailsTO.ExpiryYear = Convert.ToInt16(paymentsRequestModel.ExpiryYear);
                objInsertCardDetailsTO.Email = paymentsRequestModel.Email;
                objInsertCardDetailsTO.SecurityCode = "NC";

                objInsertCardDetailsTO.TotalPrice = Convert.ToDouble(paymentsRequestModel.Amount);
                if (paymentsRequestModel.CardIssue == "")
                    objInsertCardDetailsTO.IssueNumber = 0;
                else
                    objInsertCardDetailsTO.IssueNumber = Convert.ToInt16(paymentsRequestModel.CardIssue);

                if (!int.TryParse(paymentsRequestModel.IssueMonth, out int issueMonth) || issueMonth <= 0)
                {
                    objInsertCardDetailsTO.IssueMonth = 0;
                }
                else
                {
                    objInsertCardDetailsTO.IssueMonth = Convert.ToInt16(paymentsRequestModel.IssueMonth);
                }


                if (!int.TryParse(paymentsRequestModel.IssueYear, out int issueYear) || issueYear <= 0)
                {
                    objInsertCardDetailsTO.IssueYear = 0;
                }
                else
                {
                    objInsertCardDetailsTO.IssueYear = Convert.ToInt32(paymentsRequestModel.IssueYear);
                }

                objInsertCardDetailsTO.TransactionNumber = paymentsRequestModel.activeContext.sReference.ToString();

                // Which stored row UpdateCardDetailsTO changes is decided inside the data
                // provider; this method only supplies the order number and the new values.
                if (paymentsRequestModel.OrderNumber != "")
                {
                    objInsertCardDetailsTO.OrderNumber = paymentsRequestModel.OrderNumber;
                    objInsertCardDetailsTO.OrderTakenBy = paymentsRequestModel.OrderTakenBy;
                    _orderPayslipsDataProvider.UpdateCardDetailsTO(objInsertCardDetailsTO);

                }
                else
                {

                    // With no order number, the row is keyed by the invoice number with every "ZN"
                    // turned into "PN", the same reference used in the redirect URL.
                    objInsertCardDetailsTO.OrderNumber = paymentsRequestModel.activeContext.InvoiceNumber.ToString().Replace("ZN", "PN");

                    objInsertCardDetailsTO.OrderTakenBy = paymentsRequestModel.OrderTakenBy;
                    _orderPayslipsDataProvider.UpdateCardDetailsTO(objInsertCardDetailsTO);
                }

            }
        }
        #region Enum
        /// <summary>
        /// Stages that the result switches assign to m_fmFormMode: the form itself, waiting for the
        /// card issuer, and showing a result.
        /// </summary>
        private enum FORM_MODE
        {
            PAYMENT_FORM,
            THREE_D_SECURE,
            RESULTS
        }
        #endregion
    }
}
