/*
 * Runs card payments for an order through two POST endpoints and a payment gateway client library.
 * SubmitCardDetail checks the posted card form with ValidateCardDetails, then either sends a sale
 * to the gateway or skips it, and stores the card row through SubmitCardDetails. When the gateway
 * asks for 3D Secure, the response carries ACSURL, PaREQ, TermURL and CrossReference for the
 * client to post to the card issuer. The client later calls PayByCardData with the returned PaRES
 * and CrossReference, and PerformThreeDSecureAuthentication completes the payment. The isValid
 * field and the is*Valid flags are shared state: the validation writes them, and the submit flow
 * reads and resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using TortaVex.Models;
using MimeKit;
using ThePaymentGateway.Common;
using ThePaymentGateway.PaymentSystem;
using MailKit.Net.Smtp;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Text.RegularExpressions;
using TortaVex.DataProviders;
using TortaVex.Web.Models;

namespace TortaVex.Web.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "PayByCard", so the routes are
    /// api/PayByCard/paybycarddata and api/PayByCard/submitcarddetail. [ApiController] makes
    /// ASP.NET Core bind complex parameters from the request body and answer 400 automatically on
    /// model-binding errors.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PayByCardController : ControllerBase
    {

        /// <summary>
        /// Stage that a gateway response leads to. Each branch of the response switches sets it,
        /// but only THREE_D_SECURE is read later, where SubmitCardDetail returns Ok with the ACS
        /// fields instead of BadRequest.
        /// </summary>
        enum FORM_MODE
        {
            PAYMENT_FORM,
            THREE_D_SECURE,
            RESULTS
        };

        /// <summary>
        /// Removes every character matched by the regex class \d, which in .NET covers all Unicode
        /// decimal digits. Other characters stay as they are, so "Leeds 12" becomes "Leeds " with
        /// its trailing space. Used only on the cardholder city before it goes into the gateway
        /// address.
        /// </summary>
        static public string RemoveDigits(string key)
        {
            return Regex.Replace(key, @"\d", "");
        }



        /// <summary>
        /// Starts as PAYMENT_FORM, the enum's first and default value, until a gateway response
        /// switch assigns it. A request with a communication failure therefore still reads
        /// PAYMENT_FORM.
        /// </summary>
        private FORM_MODE m_fmFormMode;    //  Stores the current page mode

        /// <summary>
        /// The four 3D Secure values taken from the gateway's output when authentication is
        /// required. They are copied straight into the response model in the same request.
        /// </summary>
        protected internal string m_szPaREQ;
        protected internal string m_szTermURL;
        protected internal string m_szACSURL;
        protected internal string m_szCrossReference;

        /// <summary>
        /// Filled by PayByCardData with seven entries each: a "[Year]" placeholder at index 0, then
        /// six years.
        /// </summary>
        public string[] arrExpiryYear;
        public string[] arrIssueYear;


        #region private variables
        /// <summary>
        /// 1 means the request is still acceptable and 0 means it failed. ValidateCardDetails only
        /// ever lowers it to 0. SubmitCardDetail then reuses it for the gateway outcome, resetting
        /// it to 0 before the response switch so that only a SUCCESS status raises it back to 1.
        /// ASP.NET Core creates a controller per request, so each request starts at 1.
        /// </summary>
        public int isValid = 1;
        public bool isCardNumberValid = true;
        public bool isSecurityCodeValid = true;
        public bool isExpiryDateValid = true;
        public bool isIssueNoValid = true;
        public bool isIssueDateValid = true;

        /// <summary>
        /// Entity context used for reads: card types, the customer's invoice and total cost, and
        /// any existing card row.
        /// </summary>
        private readonly TortaVex.Models.Renberel_TortavexContext _context;
        /// <summary>
        /// Writes card rows (insert or update), raw column updates and order status changes.
        /// </summary>
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;
        /// <summary>
        /// Supplies ONLINE_CARD_PAYMENTS, FolderName and sFileExtension.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings;

        #endregion
        /// <summary>
        /// All three dependencies come from dependency injection and are only stored here.
        /// </summary>
        public PayByCardController(IOptions<SiteConfigurationSettings> siteConfigurationSettings, Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider)
        {
            _siteConfigurationSettings = siteConfigurationSettings;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;


        }

        /// <summary>
        /// Prepares the payment page: an HTML order summary, the year lists and the card types.
        /// When the call carries both PaRES and CrossReference, it also finishes 3D Secure
        /// authentication, which fills errorMessage or redirectUrl on the same response.
        /// </summary>
        [HttpPost("paybycarddata")]
        public ActionResult<object> PayByCardData(PayByCardRequestModel payByCardRequestModel)
        {

            PayByCardResponseModel payByCardResponseModel = new PayByCardResponseModel();

            char[] separators = { ',' };
            // The three comma lists are parallel, so entry i of each describes one line item. All
            // three strings must be non-null, and the description and amount lists need at least
            // as many entries as the quantity list, or the loop below throws.
            string[] arrItemsQty = payByCardRequestModel.activeContext.ItemsQty.Split(separators);
            string[] arrItemsDesc = payByCardRequestModel.activeContext.ItemsDesc.Split(separators);
            string[] arrItemsAmt = payByCardRequestModel.activeContext.ItemsAmt.Split(separators);



            // The check reads the context's CustomerID before it is overwritten from the request
            // further down. A context without a customer gets an empty summary, and amt is left
            // untouched.
            if (string.IsNullOrEmpty(payByCardRequestModel.activeContext.CustomerID))
            {
                payByCardResponseModel.lblItems = "";
            }
            else
            {
                // Example: ItemsQty "2,1", ItemsDesc "Cake,Tart" and ItemsAmt "10.00,4.50" give "2
                // Cake 10.00 <br /> 1 Tart 4.50 <br /> " after the bold header line.
                payByCardResponseModel.lblItems = "<strong>You have purchased " + payByCardRequestModel.activeContext.ItemsTotalQty + " item(s) </strong><br /> ";
                for (int i = 0; i < arrItemsQty.Length; i++)
                {
                    payByCardResponseModel.lblItems += arrItemsQty[i] + " " + arrItemsDesc[i] + " " + arrItemsAmt[i] + " <br /> ";
                }
                payByCardRequestModel.amt = Convert.ToDecimal(payByCardRequestModel.activeContext.invTotal);
                // The total is shown with two decimals, so an invTotal of 12.5 displays as
                // "£12.50".
                payByCardResponseModel.lblItems = payByCardResponseModel.lblItems + "<strong> Total Amount Payable: £" + Convert.ToDecimal(payByCardRequestModel.activeContext.invTotal).ToString("0.00") + "</strong>";
            }

            // The request's top-level CustomerID always wins over the context's value from here
            // on. PerformThreeDSecureAuthentication and the stored row both read it from the
            // context.
            payByCardRequestModel.activeContext.CustomerID = payByCardRequestModel.CustomerID;

            // One order number fills both OrderNumber and InvoiceNumber. InvoiceNumber is later
            // built into the 3D Secure TermURL and the invoice file name.
            if (!string.IsNullOrEmpty(payByCardRequestModel.OrderNumber))
            {
                payByCardRequestModel.activeContext.OrderNumber = payByCardRequestModel.OrderNumber.ToString();
                payByCardRequestModel.activeContext.InvoiceNumber = payByCardRequestModel.OrderNumber.ToString();
            }

            // Index 0 holds the "[Year]" placeholder that ValidateCardDetails rejects. If the
            // current year is Y, expiry years run Y to Y+5 and issue years run Y-5 to Y.
            arrExpiryYear = new string[7];
            arrIssueYear = new string[7];

            arrExpiryYear[0] = "[Year]";
            arrIssueYear[0] = "[Year]";

            arrExpiryYear[1] = DateTime.Today.Year.ToString();
            arrIssueYear[1] = Convert.ToString(DateTime.Today.Year - 5);
            // Index 1 is set before the loop, so i from 1 to 5 fills indices 2 to 6, and the
            // arrays end at Y+5 and Y.
            for (int i = 1; i < 6; i++)
            {
                arrExpiryYear[i + 1] = Convert.ToString(DateTime.Today.Year + i);
                arrIssueYear[i + 1] = Convert.ToString(DateTime.Today.Year - 5 + i);
            }




            // Card types are read from the database on every call.
            payByCardResponseModel.cardTypes = _context.CardTypeMaster.ToList();


            // Both values must be present. That marks the return from the issuer's authentication
            // page, and its result is written straight into the response model.
            if (!string.IsNullOrEmpty(payByCardRequestModel.PaRES) && !string.IsNullOrEmpty(payByCardRequestModel.CrossReference))
            {
                PerformThreeDSecureAuthentication(payByCardRequestModel.PaRES, payByCardRequestModel.CrossReference, payByCardRequestModel, payByCardResponseModel);

            }

            // The context is echoed back so the client keeps the CustomerID and order numbers set
            // above.
            payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
            return Ok(payByCardResponseModel);

        }


        [HttpPost("submitcarddetail")]
        public ActionResult<object> SubmitCardDetail(PayByCardRequestModel payByCardRequestModel)
        {

            //##########################################################
            //## Call the Payment System                              ##
            //##########################################################
            PayByCardResponseModel payByCardResponseModel = new PayByCardResponseModel();
            // The bool is passed by value, so this local stays false. ValidateCardDetails reports
            // only through isValid and the text it returns.
            bool cardNumberValid = false;

            // The returned text always ends with "</ul>", even when nothing failed.
            string szFlagMessage = ValidateCardDetails(payByCardRequestModel, cardNumberValid);
            // Any failed check gives a 400 carrying every accumulated message.
            if (isValid == 0)
            {


                payByCardResponseModel.errorMessage = szFlagMessage;
                return BadRequest(payByCardResponseModel);
            }


            if (isValid == 1)
            {






                // Defaults to true. A missing setting makes ToString throw, and text that
                // Convert.ToBoolean can't read, such as "yes", throws FormatException; both are
                // caught, leaving true. "True" and "false" are read case-insensitively.
                bool onlineCardPayments = true;

                try
                {
                    onlineCardPayments = Convert.ToBoolean(_siteConfigurationSettings.Value.ONLINE_CARD_PAYMENTS.ToString());
                }
                catch
                {

                }
                // The gateway is used only when Address2 is not exactly "A1P" (case-sensitive;
                // null also counts as not equal) and online payments are on. Otherwise the else
                // branch stores the card with a fixed reference and no charge is attempted.
                if ("A1P".Equals(payByCardRequestModel.CardHolderAddress2) == false & onlineCardPayments == true)
                {


                    string strMessage = null;
                    bool blnSuccess = false;
                    RequestGatewayEntryPointList gatewayEntryPoints;
                    GatewayOutput gatewayOutput;
                    TransactionOutputMessage transactionOutputMessage;
                    string previousStatusDetail = null;
                    bool showPreviousStatus = false;

                    StringBuilder errorMessageBuilder;
                    int i;

                    // Three hosts are built by prefixing gw1., gw2. and gw3. to the processor
                    // domain. The same list is built again in PerformThreeDSecureAuthentication.
                    gatewayEntryPoints = new RequestGatewayEntryPointList();
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw1." + GlobalSiteSettings.PaymentProcessorFullDomain, 100, 2));
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw2." + GlobalSiteSettings.PaymentProcessorFullDomain, 200, 2));
                    gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw3." + GlobalSiteSettings.PaymentProcessorFullDomain, 300, 2));

                    TransactionControl transactionControl = new TransactionControl(
                        new NullableBool(true),
                        new NullableBool(true),
                        new NullableBool(true),
                        new NullableBool(true),
                        new NullableInt(60),
                        null,
                        null,
                        null,
                        null,
                        null,
                        null);


                    // These start null so that an empty month or year reaches CreditCardDate as a
                    // null part rather than 0.
                    NullableInt niExpiryMonth = null;
                    NullableInt niExpiryYear = null;
                    NullableInt niIssueMonth = null;
                    NullableInt niIssueYear = null;
                    CreditCardDate issueDate = null;

                    if (!string.IsNullOrEmpty(payByCardRequestModel.ExpiryMonth))
                    {
                        niExpiryMonth = new NullableInt(Convert.ToInt32(payByCardRequestModel.ExpiryMonth));
                    }
                    // Substring(2, 2) keeps the last two digits of a four-digit year, so a year
                    // ending in 31 is sent as 31. The year must be at least four characters long;
                    // Substring returns exactly two characters or throws.
                    if (!string.IsNullOrEmpty(payByCardRequestModel.ExpiryYear.Substring(2, 2)))
                    {
                        niExpiryYear = new NullableInt(Convert.ToInt32(payByCardRequestModel.ExpiryYear.Substring(2, 2)));
                    }

                    CreditCardDate expiryDate = new CreditCardDate(niExpiryMonth, niExpiryYear);

                    // Only these three exact, case-sensitive card type names send an issue date.
                    // Every other type sends null.
                    if (payByCardRequestModel.CardType == "Switch" || payByCardRequestModel.CardType == "Maestro" || payByCardRequestModel.CardType == "Solo")
                    {
                        if (!string.IsNullOrEmpty(payByCardRequestModel.IssueMonth))
                        {
                            niIssueMonth = new NullableInt(Convert.ToInt32(payByCardRequestModel.IssueMonth));
                        }
                        // The same two-digit cut is applied to the issue year. ValidateCardDetails
                        // has already required IssueYear to be non-empty and not "[Year]" for
                        // these types.
                        if (!string.IsNullOrEmpty(payByCardRequestModel.IssueYear.Substring(2, 2)))
                        {
                            niIssueYear = new NullableInt(Convert.ToInt32(payByCardRequestModel.IssueYear.Substring(2, 2)));
                        }

                        issueDate = new CreditCardDate(niIssueMonth, niIssueYear);
                    }
                    else
                    {
                        issueDate = null;
                    }

                    CardDetails cardDetails = new CardDetails(
                   payByCardRequestModel.CardHolderName,
                   payByCardRequestModel.CardNumber,
                   expiryDate,
                   issueDate,
                   payByCardRequestModel.CardIssue,
                   payByCardRequestModel.SecurityCode);

                    // The address is sent as Address, Address2, two empty fields, the city with
                    // digits stripped, an empty field, the postcode and null. It is followed by
                    // two "N/A" values and the client's remote IP address.
                    CustomerDetails customerDetails = new CustomerDetails(new AddressDetails
                        (payByCardRequestModel.CardHolderAddress,
                         payByCardRequestModel.CardHolderAddress2,
                         String.Empty,
                         String.Empty,
                         RemoveDigits(payByCardRequestModel.CardHolderCity),
                         String.Empty,
                         payByCardRequestModel.CardHolderPostCode,
                         null),
                      "N/A",
                      "N/A",
                      HttpContext.Connection.RemoteIpAddress.ToString());

                    // The order reference sent to the gateway defaults to the current tick count.
                    // It is replaced by an "Order No" line when an invoice is found, and any
                    // lookup error is swallowed, so the tick value stays.
                    string Info = DateTime.Now.Ticks.ToString();
                    try
                    {
                        TortaVex.Models.Entities.InvoiceMaster invoice;

                        // Takes the first invoice for the customer with no ordering applied, so
                        // the code does not decide which one is used when several exist.
                        invoice = _context.InvoiceMaster.Where(x => x.CustomerId == Convert.ToInt16(payByCardRequestModel.CustomerID)).FirstOrDefault();

                        if (invoice != null)
                        {
                            Info = "\tOrder No: " + invoice.InvoiceNumber + "\r\n";
                        }
                    }
                    catch
                    {

                    }

                    // The charge comes from CustomerMaster.TotalCost times 100 as whole minor
                    // units, not from the request's amount. For example, 12.34 gives 1233.99… as a
                    // double, and Convert.ToInt32 rounds it to 1234. Single throws when zero or
                    // several customers match, and this call is outside any try.
                    CardDetailsTransaction cardTransaction = new CardDetailsTransaction(
                        gatewayEntryPoints,
                        new MerchantDetails(GlobalSiteSettings.MerchantID, GlobalSiteSettings.Password),
                        new TransactionDetails(
                            TRANSACTION_TYPE.SALE,
                            new NullableInt(Convert.ToInt32(Convert.ToDouble(_context.CustomerMaster.Single(x => x.CustomerId == Convert.ToInt32(payByCardRequestModel.CustomerID)).TotalCost) * 100)),
                            new NullableInt(826),
                            Info,
                            String.Empty,
                            transactionControl,
                            new ThreeDSecureBrowserDetails(
                                new NullableInt(0),
                                "*/*",
                                HttpContext.Request.Headers["User-Agent"])),
                        cardDetails,
                        customerDetails,
                        null);


                    //If we can't communicate with the payment system, output error message on payment form.
                    if (!cardTransaction.ProcessTransaction(out gatewayOutput, out transactionOutputMessage))
                    {
                        // With a communication failure, isValid becomes 0 and m_fmFormMode stays
                        // PAYMENT_FORM, so the request ends in the final BadRequest carrying this
                        // message.
                        strMessage = "Couldn't communicate with payment gateway";
                        blnSuccess = false;
                        isValid = 0;
                    }
                    else
                    {
                        //Check response
                        isValid = 0;
                        // isValid was reset to 0 just above, so only the SUCCESS branch lets the
                        // request reach the success path.
                        switch (gatewayOutput.StatusCode)
                        {
                            case GatewayOutput.SUCCESS://: //Successful transaction. This could be a successful authorisation, a successful refund or a successful void
                                blnSuccess = true;
                                m_fmFormMode = FORM_MODE.RESULTS;

                                //Just display the message
                                strMessage = gatewayOutput.Message;
                                isValid = 1;
                                break;

                            case GatewayOutput.THREE_D_SECURE_AUTHENTICATION_REQUIRED://: //3D Secure authentication is required before the transaction can be completed. If you are configured to use Automatic 3D Secure, or you have called the UseThreeDSecure property of the TransactionControl class, you will get this response for cards that are signed up to 3D Secure. If you are presenting your own form of 3D Secure authentication using 3D Secure Auth then you will need to present this screen to allow the user to authenticate.
                                // Requires activeContext.InvoiceNumber to be set, since its
                                // ToString is built into the TermURL. The card row is saved now,
                                // with the gateway message as its transaction number.
                                // PerformThreeDSecureAuthentication later overwrites that
                                // TransactionNumber by CustomerID. Expiry values are copied into
                                // the context so that SubmitCardDetails can fall back to them.
                                m_fmFormMode = FORM_MODE.THREE_D_SECURE;



                                m_szTermURL = GlobalSiteSettings.SiteSecureBaseURL + "/ThreeDSecureLandingPage.aspx?CustomerID=" + payByCardRequestModel.activeContext.CustomerID + "&OrderNumber=" + payByCardRequestModel.activeContext.InvoiceNumber.ToString();
                                m_szPaREQ = transactionOutputMessage.ThreeDSecureOutputData.PaREQ;
                                m_szACSURL = transactionOutputMessage.ThreeDSecureOutputData.ACSURL;
                                m_szCrossReference = transactionOutputMessage.CrossReference;
                                payByCardResponseModel.ACSURL = m_szACSURL;
                                payByCardResponseModel.PaREQ = m_szPaREQ;
                                payByCardResponseModel.TermURL = m_szTermURL;
                                payByCardResponseModel.CrossReference = m_szCrossReference;


                                payByCardRequestModel.activeContext.ExpiryMonth = payByCardRequestModel.ExpiryMonth;
                                payByCardRequestModel.activeContext.ExpiryYear = payByCardRequestModel.ExpiryYear;
                                payByCardRequestModel.activeContext.sReference = gatewayOutput.Message;
                                SubmitCardDetails(payByCardRequestModel);
                                // Keeping isValid at 0 routes the request to the THREE_D_SECURE
                                // branch below, which returns Ok with the ACS fields filled.
                                isValid = 0;
                                break;

                            case GatewayOutput.REFERRED://: //The transaction was sent to the card issuer for authorisation as the transaction was deemed suspicious. If you would like to do a Manual Authorisation then you can look at the AuthCode and other properties of the TransactionResult for further information. Alternatively, you can contact the Payment Gateway Helpdesk to perform the Manual Authorisation.
                                blnSuccess = false;
                                m_fmFormMode = FORM_MODE.RESULTS;
                                strMessage = gatewayOutput.Message;
                                break;

                            // Even when the earlier transaction succeeded, isValid stays 0. The
                            // request therefore ends in the showPreviousStatus branch, a 400
                            // carrying both the new and the earlier message.
                            case GatewayOutput.DUPLICATE_TRANSACTION://: //A duplicate transaction was identified. Either use the PreviousTransactionResult to determine if a duplicate transaction is a success or use a different TransactionTag, if the transaction you are processing is a new transaction
                                m_fmFormMode = FORM_MODE.RESULTS;
                                strMessage = gatewayOutput.Message;
                                if (gatewayOutput.PreviousTransactionResult.StatusCode.Value == GatewayOutput.SUCCESS)
                                {
                                    blnSuccess = true;
                                }
                                else
                                {
                                    blnSuccess = false;
                                }
                                previousStatusDetail = gatewayOutput.PreviousTransactionResult.Message;
                                showPreviousStatus = true;
                                break;

                            // Each gateway error becomes a list item. Two errors give "<br
                            // /><ul><li>a</li><li>b</li></ul>", appended to the main message; no
                            // errors add nothing.
                            case GatewayOutput.TRANSACTION_VALIDATION_FAILURE://: //Input failed validation on the Payment Gateway. This could be for a number of reasons such as failed CV2Avs validation, or failing 3D Secure authentication. You should check with the end user that the information they supplied was correct.
                                blnSuccess = false;
                                m_fmFormMode = FORM_MODE.PAYMENT_FORM;
                                errorMessageBuilder = new StringBuilder();
                                if (gatewayOutput.ErrorMessages.Count > 0)
                                {
                                    errorMessageBuilder.Append("<br /><ul>");
                                    for (i = 0; i < gatewayOutput.ErrorMessages.Count; i++)
                                    {
                                        errorMessageBuilder.AppendFormat("<li>{0}</li>", gatewayOutput.ErrorMessages[i]);
                                    }
                                    errorMessageBuilder.Append("</ul>");
                                }

                                strMessage = gatewayOutput.Message + errorMessageBuilder.ToString();
                                break;

                            default:                                            //The transaction was not successful. Check the Message property of the TransactionOutputMessage for further information. This could be down to invalid input, such as an incorrect card number or incorrect expiry date.
                                blnSuccess = false;
                                m_fmFormMode = FORM_MODE.PAYMENT_FORM;
                                strMessage = gatewayOutput.Message;
                                break;
                        }
                    }   //end payment system communication
                        //##########################################################
                        //##########################################################

                    if (isValid == 1)
                    {
                        // This value is replaced straight away by the cleaned message. A message
                        // of "AuthCode: 123456" is stored as "123456".
                        payByCardRequestModel.activeContext.sReference = gatewayOutput.Message;
                        if (strMessage.Contains("AuthCode: "))
                        {
                            strMessage = strMessage.Replace("AuthCode: ", string.Empty);
                        }

                        payByCardRequestModel.activeContext.sReference = strMessage;




                        // SubmitCardDetails turns a null PaymentMethod into an empty string, so
                        // the check that follows still sees it empty and sets "CARD".
                        SubmitCardDetails(payByCardRequestModel);

                        if (string.IsNullOrEmpty(payByCardRequestModel.activeContext.PaymentMethod))
                        {
                            payByCardRequestModel.activeContext.PaymentMethod = "CARD";

                        }

                        payByCardResponseModel.redirectUrl = "SubmitOrder.aspx?CustomerID=" + payByCardRequestModel.activeContext.CustomerID;
                        payByCardResponseModel.errorMessage = "";
                        payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
                        return Ok(payByCardResponseModel);
                    }
                    else if (showPreviousStatus)
                    {
                         // Reached only from the DUPLICATE_TRANSACTION branch; the two messages
                         // are joined with a line break.
                         szFlagMessage = strMessage + "<br />" + previousStatusDetail;
                        payByCardResponseModel.errorMessage = szFlagMessage;
                        payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
                        return BadRequest(payByCardResponseModel);

                    }
                    else if (m_fmFormMode == FORM_MODE.THREE_D_SECURE)
                    {
                        payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
                        return Ok(payByCardResponseModel);
                    }
                    // Used for communication failures, referrals, validation failures and every
                    // other non-success status.
                    szFlagMessage = strMessage;
                    payByCardResponseModel.errorMessage = szFlagMessage;
                    payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
                    return BadRequest(payByCardResponseModel);

                }
                else
                {
                    // Without the gateway, the fixed reference 99999999 is stored as the
                    // transaction number and the request always succeeds. This redirect URL has no
                    // ".aspx" suffix, unlike the gateway success path.
                    payByCardRequestModel.activeContext.sReference = "99999999";
                    SubmitCardDetails(payByCardRequestModel);

                    if (string.IsNullOrEmpty(payByCardRequestModel.activeContext.PaymentMethod))
                    {
                        payByCardRequestModel.activeContext.PaymentMethod = "CARD";

                    }
                    payByCardResponseModel.redirectUrl = "SubmitOrder?CustomerID=" + payByCardRequestModel.activeContext.CustomerID;
                    payByCardResponseModel.errorMessage = "";
                    payByCardResponseModel.activeContext = payByCardRequestModel.activeContext;
                    return Ok(payByCardResponseModel);
                }



            }

            else
            {
                return Ok(payByCardResponseModel);
            }


        }
        #region private functions

        /// <summary>
        /// function to check if card details entered by user are correct.
        /// if entered details are not valid then make isValid = 0
        /// </summary>
        private string ValidateCardDetails(PayByCardRequestModel payByCardRequestModel, bool cardNumberValid)
        {

            // Runs every check without stopping early. Each failure sets isValid to 0 and appends
            // a "* … !<br>" line. Missing name and postcode give "* Please enter a Card Holder
            // Name !<br>* Please enter a Post Code !<br></ul>".
            String val = "";

            // A CardTypeId of 0 or below counts as no selection.
            if (payByCardRequestModel.CardTypeId <= 0)
            {
                isValid = 0;
                val += "* Please select Card Type !<br>";
            }

            if (string.IsNullOrEmpty(payByCardRequestModel.CardHolderName))
            {
                isValid = 0;
                val += "* Please enter a Card Holder Name !<br>";
            }

            if (string.IsNullOrEmpty(payByCardRequestModel.CardHolderAddress))
            {
                isValid = 0;
                val += "* Please enter a Card Holder Address !<br>";
            }



            if (string.IsNullOrEmpty(payByCardRequestModel.CardHolderCity))
            {
                isValid = 0;
                val += "* Please enter a Card Holder City !<br>";
            }



            if (string.IsNullOrEmpty(payByCardRequestModel.CardHolderPostCode))
            {
                isValid = 0;
                val += "* Please enter a Post Code !<br>";
            }

            if (!string.IsNullOrEmpty(payByCardRequestModel.CardNumber) && payByCardRequestModel.CardNumber.Equals("") == false)
            {
                // Accepts 14 to 20 characters, with no space, '.', '+' or '-', that double.Parse
                // can read. A 16-digit number passes, while a 13-digit one or "4111 1111" fails on
                // length or the space.
                if (payByCardRequestModel.CardNumber.Length > 13 & payByCardRequestModel.CardNumber.Length < 21 && payByCardRequestModel.CardNumber.Contains(" ") == false && payByCardRequestModel.CardNumber.Contains(".") == false && payByCardRequestModel.CardNumber.Contains("+") == false && payByCardRequestModel.CardNumber.Contains("-") == false)
                {
                    try
                    {

                        double.Parse(payByCardRequestModel.CardNumber);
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
            // The parameter can only turn true inside the parse above, so an empty, wrongly sized
            // or unparsable number lands here.
            if (cardNumberValid == false)
            {

                isValid = 0;
                isCardNumberValid = false;
                val += "* Please enter a valid Card Number !<br>";
            }
            if (string.IsNullOrEmpty(payByCardRequestModel.ExpiryMonth))
            {
                isValid = 0;
                isExpiryDateValid = false;
                val += "* Please select Expiry Month !<br>";
            }

            // "[Year]" is the placeholder at index 0 of the year lists built by PayByCardData.
            if (string.IsNullOrEmpty(payByCardRequestModel.ExpiryYear) || payByCardRequestModel.ExpiryYear.Equals("[Year]"))
            {
                isValid = 0;
                isExpiryDateValid = false;
                val += "* Please select Expiry Year !<br>";
            }

            if (!string.IsNullOrEmpty(payByCardRequestModel.ExpiryYear) && payByCardRequestModel.ExpiryYear.Equals("[Year]") == false && !string.IsNullOrEmpty(payByCardRequestModel.ExpiryMonth))
            {

                // Expiry is taken as the last day of the month at midnight. Year and month must be
                // numeric, or Convert throws FormatException, and the month must be 1 to 12, or
                // DaysInMonth throws; neither is caught.
                int daysInMonth = DateTime.DaysInMonth(Convert.ToInt32(payByCardRequestModel.ExpiryYear), Convert.ToInt32(payByCardRequestModel.ExpiryMonth));
                DateTime expDate = new DateTime(Convert.ToInt32(payByCardRequestModel.ExpiryYear), Convert.ToInt32(payByCardRequestModel.ExpiryMonth), daysInMonth);
                var diffDate = expDate.Subtract(DateTime.Now);
                // TimeSpan.Days truncates toward zero. At 15:00 on the expiry day the difference
                // is -15h, Days is 0, and the card passes. From the next day's midnight on, Days
                // is at most -1, and the card fails.
                if (diffDate.Days < 0)
                {
                    isValid = 0;
                    isExpiryDateValid = false;
                    val += "* Please select valid Expiry Month, Expiry Year !<br>";
                }
            }

            // SecurityCode must be non-null. "123" passes, "1234" fails the length test and "12a"
            // fails int.Parse.
            if (payByCardRequestModel.SecurityCode.Length != 3)
            {
                isValid = 0;
                isSecurityCodeValid = false;
                val += "* Please enter a valid Security Code !<br>";
            }
            else
            {
                try
                {
                    int.Parse(payByCardRequestModel.SecurityCode);
                }
                catch (Exception)
                {
                    isSecurityCodeValid = false;
                    isValid = 0;
                    val += "* Please enter a valid Security Code !<br>";
                }


            }
            // Issue month and year are required only for these three card types. IssueMonth must
            // be non-null here, because it is compared with Equals.
            if (payByCardRequestModel.CardType == "Switch" || payByCardRequestModel.CardType == "Maestro" || payByCardRequestModel.CardType == "Solo")
            {
                // "[Month]" is treated as an unselected month, the same as an empty string.
                if (payByCardRequestModel.IssueMonth.Equals("") || payByCardRequestModel.IssueMonth.Equals("[Month]"))
                {
                    isValid = 0;
                    isIssueDateValid = false;
                    val += "* Please select Issue Month  !<br>";
                }

                if (string.IsNullOrEmpty(payByCardRequestModel.IssueYear) || payByCardRequestModel.IssueYear.Equals("[Year]"))
                {


                    isValid = 0;
                    isIssueDateValid = false;
                    val += "* Please select Issue Year  !<br>";
                }




            }

            val += "</ul>";
            return val;

        }


        /// <summary>
        /// Function to insert card details in table
        /// </summary>
        protected void SubmitCardDetails(PayByCardRequestModel payByCardRequestModel)
        {

            // Updates the customer's existing card row when there is one and inserts one
            // otherwise. Both branches build the same fields and differ only in the integer
            // conversions for the years and in the provider call. The lookup uses the request's
            // CustomerID, but the stored value comes from activeContext.CustomerID.
            TortaVex.Models.Entities.CardDetails cardDetails;
            cardDetails = _context.CardDetails.Where(x => x.CustomerId == Convert.ToInt16(payByCardRequestModel.CustomerID)).FirstOrDefault();

            if (cardDetails == null)
            {
                InsertCardDetails insertCardDetail = new InsertCardDetails();

                insertCardDetail.CustomerID = Convert.ToInt32(payByCardRequestModel.activeContext.CustomerID);
                insertCardDetail.CardTypeID = payByCardRequestModel.CardTypeId;
                insertCardDetail.FullName = payByCardRequestModel.CardHolderName;
                insertCardDetail.Address1 = payByCardRequestModel.CardHolderAddress;
                insertCardDetail.Address2 = payByCardRequestModel.CardHolderAddress2;
                insertCardDetail.City = payByCardRequestModel.CardHolderCity;
                insertCardDetail.Postcode = payByCardRequestModel.CardHolderPostCode;
                insertCardDetail.CardNumber = payByCardRequestModel.CardNumber;
                // Convert.ToInt16 returns 0 for a null string. The fallback to the context's
                // expiry values therefore runs only when the request holds non-numeric or
                // out-of-range text.
                try
                {
                    insertCardDetail.ExpiryMonth = Convert.ToInt16(payByCardRequestModel.ExpiryMonth);
                    insertCardDetail.ExpiryYear = Convert.ToInt16(payByCardRequestModel.ExpiryYear);
                }
                catch (Exception)
                {
                    insertCardDetail.ExpiryMonth = Convert.ToInt16(payByCardRequestModel.activeContext.ExpiryMonth);
                    insertCardDetail.ExpiryYear = Convert.ToInt16(payByCardRequestModel.activeContext.ExpiryYear);
                }


                // The security code itself is never stored; the fixed text "NC" is written
                // instead.
                insertCardDetail.SecurityCode = "NC";
                insertCardDetail.TotalPrice = Convert.ToDouble(payByCardRequestModel.activeContext.invTotal);
                // An empty CardIssue is stored as 0, and null also becomes 0 through
                // Convert.ToInt16. Non-numeric text throws.
                if (payByCardRequestModel.CardIssue == "")
                {
                    insertCardDetail.IssueNumber = 0;
                }
                else
                {
                    insertCardDetail.IssueNumber = Convert.ToInt16(payByCardRequestModel.CardIssue);
                }
                // Text that doesn't parse, such as "[Month]", and values of 0 or below are stored
                // as 0.
                if (!int.TryParse(payByCardRequestModel.IssueMonth, out int issueMonth) || issueMonth <= 0)
                {
                    insertCardDetail.IssueMonth = 0;
                }
                else
                {
                    insertCardDetail.IssueMonth = Convert.ToInt16(payByCardRequestModel.IssueMonth);
                }
                if (!int.TryParse(payByCardRequestModel.IssueYear, out int issueYear) || issueYear <= 0)
                {
                    insertCardDetail.IssueYear = 0;
                }
                else
                {
                    insertCardDetail.IssueYear = Convert.ToInt32(payByCardRequestModel.IssueYear);
                }
                // sReference must be set before this call, since ToString on null throws. Every
                // caller assigns it first.
                insertCardDetail.TransactionNumber = payByCardRequestModel.activeContext.sReference.ToString();

                _orderPayslipsDataProvider.InsertCardDetails(insertCardDetail);
            }
            else
            {
                InsertCardDetails insertCardDetail = new InsertCardDetails();
                insertCardDetail.CustomerID = Convert.ToInt32(payByCardRequestModel.activeContext.CustomerID);
                insertCardDetail.CardTypeID = payByCardRequestModel.CardTypeId;

                insertCardDetail.FullName = payByCardRequestModel.CardHolderName;
                insertCardDetail.Address1 = payByCardRequestModel.CardHolderAddress;
                insertCardDetail.Address2 = payByCardRequestModel.CardHolderAddress2;
                insertCardDetail.City = payByCardRequestModel.CardHolderCity;
                insertCardDetail.Postcode = payByCardRequestModel.CardHolderPostCode;
                insertCardDetail.CardNumber = payByCardRequestModel.CardNumber;
                try
                {
                    insertCardDetail.ExpiryMonth = Convert.ToInt16(payByCardRequestModel.ExpiryMonth);
                    insertCardDetail.ExpiryYear = Convert.ToInt32(payByCardRequestModel.ExpiryYear);
                }
                catch (Exception)
                {
                    insertCardDetail.ExpiryMonth = Convert.ToInt16(payByCardRequestModel.activeContext.ExpiryMonth);
                    insertCardDetail.ExpiryYear = Convert.ToInt32(payByCardRequestModel.activeContext.ExpiryYear);
                }

                insertCardDetail.SecurityCode = "NC";
                insertCardDetail.TotalPrice = Convert.ToDouble(payByCardRequestModel.activeContext.invTotal);
                if (payByCardRequestModel.CardIssue == "")
                {
                    insertCardDetail.IssueNumber = 0;
                }
                else
                {
                    insertCardDetail.IssueNumber = Convert.ToInt16(payByCardRequestModel.CardIssue);
                }
                if (!int.TryParse(payByCardRequestModel.IssueMonth, out int issueMonth) || issueMonth <= 0)
                {
                    insertCardDetail.IssueMonth = 0;
                }
                else
                {
                    insertCardDetail.IssueMonth = Convert.ToInt16(payByCardRequestModel.IssueMonth);
                }
                if (!int.TryParse(payByCardRequestModel.IssueYear, out int issueYear) || issueYear <= 0)
                {
                    insertCardDetail.IssueYear = 0;
                }
                else
                {
                    insertCardDetail.IssueYear = Convert.ToInt16(payByCardRequestModel.IssueYear);
                }
                insertCardDetail.TransactionNumber = payByCardRequestModel.activeContext.sReference.ToString();

                _orderPayslipsDataProvider.UpdateCardDetails(insertCardDetail);
            }



           
            // Errors here are swallowed, so they never affect the stored card row. The file name
            // has the form <InvoiceNumber>_<EmailAddress><sFileExtension>.
            try
            {
                if (string.IsNullOrEmpty(payByCardRequestModel.activeContext.PaymentMethod))
                {
                    payByCardRequestModel.activeContext.PaymentMethod = string.Empty;
                }
                if (!string.IsNullOrEmpty(payByCardRequestModel.activeContext.PaymentMethod.ToString()))
                {
                    string folderName = _siteConfigurationSettings.Value.FolderName.ToString();

                    string invoiceFileName = payByCardRequestModel.activeContext.InvoiceNumber.ToString() + "_" + payByCardRequestModel.activeContext.EmailAddress + _siteConfigurationSettings.Value.sFileExtension.ToString();






                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Perform the 3D Sercure Authentication via the Payment Gateway
        /// </summary>
        private void PerformThreeDSecureAuthentication(string szPaRES, string szCrossReference, PayByCardRequestModel payByCardRequestModel, PayByCardResponseModel payByCardResponseModel)
        {

            // Sends the issuer's PaRES with the cross reference from the first gateway call and
            // writes the outcome onto the response. Success updates the stored transaction number
            // and the order status and sets redirectUrl; every other outcome sets only
            // errorMessage.
            string strMessage = null;
            bool blnSuccess = false;
                        StringBuilder errorMessageBuilder;
            int i;
            string previousStatusDetail = null;
            bool showPreviousStatus = false;


            RequestGatewayEntryPointList gatewayEntryPoints;

            // Same three hosts as the sale in SubmitCardDetail.
            gatewayEntryPoints = new RequestGatewayEntryPointList();
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw1." + GlobalSiteSettings.PaymentProcessorFullDomain, 100, 2));
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw2." + GlobalSiteSettings.PaymentProcessorFullDomain, 200, 2));
            gatewayEntryPoints.Add(new RequestGatewayEntryPoint("https://gw3." + GlobalSiteSettings.PaymentProcessorFullDomain, 300, 2));

            //We are 3D Secure so we return to the same page as the main payment to complete the payment                     
            ThreeDSecureAuthentication threeDSecureAuthentication = new ThreeDSecureAuthentication(
                gatewayEntryPoints,
                new MerchantDetails(GlobalSiteSettings.MerchantID, GlobalSiteSettings.Password),
                new ThreeDSecureInputData(szCrossReference, szPaRES),
                null);

            GatewayOutput gatewayOutput;
            TransactionOutputMessage transactionOutputMessage;

            // A communication failure only sets errorMessage; no database write happens.
            if (!threeDSecureAuthentication.ProcessTransaction(out gatewayOutput, out transactionOutputMessage))
            {
                //We couldn't communicate with the payment system

                strMessage = "Couldn't communicate with payment gateway";
                blnSuccess = true;
                payByCardResponseModel.errorMessage = strMessage;
            }
            else
            {
                // Only SUCCESS sets this flag. A duplicate whose earlier transaction succeeded
                // still goes to the errorMessage branch.
                bool blnTransactionSuccessful = false;

                //Check response
                switch (gatewayOutput.StatusCode)
                {
                    case GatewayOutput.SUCCESS://: //Successful transaction. This could be a successful authorisation, a successful refund or a successful void
                        blnSuccess = true;
                        m_fmFormMode = FORM_MODE.RESULTS;

                        //Just display the message
                        strMessage = gatewayOutput.Message;
                        blnTransactionSuccessful = true;

                        break;
                    case GatewayOutput.REFERRED://: //The transaction was sent to the card issuer for authorisation as the transaction was deemed suspicious. If you would like to do a Manual Authorisation then you can look at the AuthCode and other properties of the TransactionResult for further information. Alternatively, you can contact the Payment Gateway Helpdesk to perform the Manual Authorisation.
                        blnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        strMessage = gatewayOutput.Message;
                        break;

                    case GatewayOutput.DUPLICATE_TRANSACTION://: //A duplicate transaction was identified. Either use the PreviousTransactionResult to determine if a duplicate transaction is a success or use a different TransactionTag, if the transaction you are processing is a new transaction
                        m_fmFormMode = FORM_MODE.RESULTS;
                        strMessage = gatewayOutput.Message;
                        if (gatewayOutput.PreviousTransactionResult.StatusCode.Value == GatewayOutput.SUCCESS)
                        {
                            blnSuccess = true;
                        }
                        else
                        {
                            blnSuccess = false;
                        }
                        previousStatusDetail = gatewayOutput.PreviousTransactionResult.Message;
                        showPreviousStatus = true;
                        break;

                    case GatewayOutput.TRANSACTION_VALIDATION_FAILURE://: //Input failed validation on the Payment Gateway. This could be for a number of reasons such as failed CV2Avs validation, or failing 3D Secure authentication. You should check with the end user that the information they supplied was correct.
                        blnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        errorMessageBuilder = new StringBuilder();
                        if (gatewayOutput.ErrorMessages.Count > 0)
                        {
                            errorMessageBuilder.Append("<br /><ul>");
                            for (i = 0; i < gatewayOutput.ErrorMessages.Count; i++)
                            {
                                errorMessageBuilder.AppendFormat("<li>{0}</li>", gatewayOutput.ErrorMessages[i]);
                            }
                            errorMessageBuilder.Append("</ul>");
                        }

                        strMessage = gatewayOutput.Message + errorMessageBuilder.ToString();
                        break;
                    default:                                            //The transaction was not successful. Check the Message property of the TransactionOutputMessage for further information. This could be down to invalid input, such as an incorrect card number or incorrect expiry date.
                        blnSuccess = false;
                        m_fmFormMode = FORM_MODE.RESULTS;
                        strMessage = gatewayOutput.Message;
                        break;
                }   //end switch
                if (blnTransactionSuccessful)
                {

                    // The context keeps the raw message, including any "AuthCode: " prefix. Only
                    // the database copy is stripped, so "AuthCode: 123456" is written as "123456".
                    payByCardRequestModel.activeContext.sReference = strMessage;
                    if (strMessage.Contains("AuthCode: "))
                    {
                        strMessage = strMessage.Replace("AuthCode: ", string.Empty);
                    }
                    string tableName = " CardDetails ";
                    // The update is passed as text fragments for table, condition and assignment.
                    // The customer ID goes through Int32 conversion, so it is digits only, and
                    // single quotes in the message are doubled, so "O'K" becomes "O''K". It
                    // targets the CardDetails row saved during SubmitCardDetail's 3D Secure
                    // branch.
                    string conditionExpression = " CustomerID = " + Convert.ToInt32(payByCardRequestModel.activeContext.CustomerID).ToString();
                    string updateParameters = " TransactionNumber = '" + strMessage.Replace("'", "''") + "'";
                    _orderPayslipsDataProvider.UpdateData(conditionExpression, updateParameters, tableName);

                    //updating Invoice Approved Flag
                    int customerId = Convert.ToInt32(payByCardRequestModel.activeContext.CustomerID);
                    int newOrderStatusId = 1;
                    _orderPayslipsDataProvider.UpdateOrderStatus(customerId, newOrderStatusId);

                    if (string.IsNullOrEmpty(payByCardRequestModel.activeContext.PaymentMethod))
                    {
                        payByCardRequestModel.activeContext.PaymentMethod = "CARD";

                    }

                    // Matches the redirect SubmitCardDetail returns after a direct gateway
                    // success.
                    payByCardResponseModel.redirectUrl = "SubmitOrder.aspx?CustomerID=" + payByCardRequestModel.activeContext.CustomerID;


                }
                else
                {
                    // Set for referrals, duplicates, validation failures and other statuses;
                    // redirectUrl stays unset.
                    payByCardResponseModel.errorMessage = strMessage;
                }




                //##########################################################
                //##########################################################
            }


        }
        #endregion
    }
}
