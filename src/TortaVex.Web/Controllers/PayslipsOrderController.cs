/*
 * Exposes a payslip-ordering API. One GET action gathers every lookup list the order form needs.
 * One POST action validates a submitted order, writes it through the data provider and returns
 * invoice details. The POST path runs in a fixed order: validation, then the customer insert whose
 * id is stored on the model, then the item, optional other-details and extra-detail inserts, and
 * finally GenerateInvoice. GenerateInvoice sets an order status for some payment types and builds
 * the response. The controller itself only reads from the context; every insert and status update
 * goes through the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Models.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace TortaVex.Web.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so the actions
    /// resolve to api/PayslipsOrder/GetPageData and api/PayslipsOrder/placeorder.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PayslipsOrderController : ControllerBase
    {
        /// <summary>
        /// Used here only for reads: the lookup tables in GetPageData and the OrderStatus rows in
        /// GenerateInvoice.
        /// </summary>
        private readonly Renberel_TortavexContext _context;
        /// <summary>
        /// Performs every write for an order: customer, item, other details, extra details and
        /// status updates.
        /// </summary>
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;
        /// <summary>
        /// Read only for the company name placed on the invoice.
        /// </summary>
        private readonly IOptions<SiteConfigurationSettings> _siteConfigurationSettings;

        public PayslipsOrderController(Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider, IOptions<SiteConfigurationSettings> siteConfigurationSettings)
        {
            _siteConfigurationSettings = siteConfigurationSettings;
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
        }

        /// <summary>
        /// Returns the full contents of eight lookup tables in one payload, without filtering or
        /// paging.
        /// </summary>
        [HttpGet("GetPageData")]
        public async Task<ActionResult<PayslipsOrderPageData>> GetPageData()
        {
            var payslipsOrderPageData = new PayslipsOrderPageData();
            // Each query is awaited before the next starts because all of them share one
            // DbContext, which does not allow concurrent operations.
            payslipsOrderPageData.Titles = await _context.TitleMaster.ToListAsync();
            payslipsOrderPageData.OrderTypes = await _context.ItemTypeMaster.ToListAsync();
            payslipsOrderPageData.SalaryTypes = await _context.SalaryAmountTypeMaster.ToListAsync();
            payslipsOrderPageData.SalaryPaidTypes = await _context.SalaryTypeMaster.ToListAsync();
            payslipsOrderPageData.PayslipTypes = await _context.PayslipTypeMaster.ToListAsync();
            payslipsOrderPageData.TaxYears = await _context.TaxYearMaster.ToListAsync();
            payslipsOrderPageData.DeliveryTypes = await _context.DeliveryTypeMaster.ToListAsync();
            payslipsOrderPageData.ExtraItemMasters = await _context.ExtraItemMaster.ToListAsync();
            return payslipsOrderPageData;
        }

        /// <summary>
        /// Accepts the whole order as one model and returns either a validation message or the
        /// invoice data.
        /// </summary>
        [HttpPost("placeorder")]
        public ActionResult<object> OrderPayslips(PayslipsOrderModel payslipsOrderData)
        {
            // Validation checks orderType, so it must be copied from the customer's chosen item
            // type before validating. A zero ItemTypeID is therefore rejected as an invalid order
            // type.
            payslipsOrderData.orderType = payslipsOrderData.customerDetails.ItemTypeID;
            var validationResult = ValidatePayslipsOrderData(payslipsOrderData);
            // The validator wraps its outcome in ActionResult<object>. Only a BadRequest produces
            // a BadRequestObjectResult, while the success path returns a plain OkResult and falls
            // through.
            if (validationResult.Result is BadRequestObjectResult)
                return validationResult;

            // Validation already proved this value converts, so this conversion runs on a
            // known-parsable value.
            payslipsOrderData.employerDetails.StartDate = Convert.ToDateTime(payslipsOrderData.employerDetails.StartDate);

            // Zero and negative ids are stored as 0. Positive ids pass through Convert.ToInt16,
            // which throws OverflowException for values above 32767.
            if (payslipsOrderData.employerDetails.SalaryAmountTypeID <= 0)
                payslipsOrderData.employerDetails.SalaryAmountTypeID = 0;
            else
                payslipsOrderData.employerDetails.SalaryAmountTypeID = Convert.ToInt16(payslipsOrderData.employerDetails.SalaryAmountTypeID);

            if (payslipsOrderData.employerDetails.SalaryTypeID <= 0)
                payslipsOrderData.employerDetails.SalaryTypeID = 0;
            else
                payslipsOrderData.employerDetails.SalaryTypeID = Convert.ToInt16(payslipsOrderData.employerDetails.SalaryTypeID);

            // The returned customer id is the key for everything below. It is written onto the
            // model before the later inserts receive the model and before GenerateInvoice uses it
            // for the status update and invoice.
            int customerId = _orderPayslipsDataProvider.InsertPayslipDetails(payslipsOrderData);
            payslipsOrderData.customerId = customerId;

            payslipsOrderData.orderType = payslipsOrderData.customerDetails.ItemTypeID;

            _orderPayslipsDataProvider.InsertItemDetails(payslipsOrderData);

            // Both flags are reset and then derived from the submitted fields rather than trusted
            // from the client.
            payslipsOrderData.otherDetails.isDeliveryDetails = false;
            payslipsOrderData.otherDetails.isAdditionalDetails = false;

            // Any one non-empty delivery text field, or a DeliveryTypeID above 0, marks the order
            // as having delivery details.
            if (!string.IsNullOrEmpty(payslipsOrderData.otherDetails.FullName) || !string.IsNullOrEmpty(payslipsOrderData.otherDetails.Address1) || !string.IsNullOrEmpty(payslipsOrderData.otherDetails.Address2) || !string.IsNullOrEmpty(payslipsOrderData.otherDetails.City) || !string.IsNullOrEmpty(payslipsOrderData.otherDetails.Postcode) || payslipsOrderData.otherDetails.DeliveryTypeID > 0)
            {
                payslipsOrderData.otherDetails.isDeliveryDetails = true;
            }
            if (payslipsOrderData.otherDetails.FaxRequired || payslipsOrderData.otherDetails.EmailRequired || !string.IsNullOrEmpty(payslipsOrderData.otherDetails.Description))
            {
                payslipsOrderData.otherDetails.isAdditionalDetails = true;
            }
            // Other details are written only when at least one of the two flags is set. An order
            // with no delivery or additional data creates no row.
            if (payslipsOrderData.otherDetails.isDeliveryDetails || payslipsOrderData.otherDetails.isAdditionalDetails)
            {
                _orderPayslipsDataProvider.InsertOtherDetails(payslipsOrderData);
            }

            var blnInsert = false;
            // Each submitted extra item becomes its own row tied to the new customer id, keeping
            // the list order.
            if (payslipsOrderData.extraDetails.Count() > 0)
            {
                for (int i = 0; i < payslipsOrderData.extraDetails.Count(); i++)
                {
                    var objExtraDetails = new PaySlipsExtraDetails();
                    objExtraDetails.CustomerID = customerId;
                    objExtraDetails.ExtraItemID = payslipsOrderData.extraDetails[i].ExtraItemID;

                    objExtraDetails.Description = payslipsOrderData.extraDetails[i].Description;
                    _orderPayslipsDataProvider.InsertExtraDetails(objExtraDetails);
                    blnInsert = true;
                }
                if (!blnInsert)
                {
                    if (!string.IsNullOrEmpty(payslipsOrderData.extraDetails[0].Description))
                    {
                        var objExtraDetails = new PaySlipsExtraDetails();
                        objExtraDetails.Description = payslipsOrderData.extraDetails[0].Description;
                        _orderPayslipsDataProvider.InsertExtraDetails(objExtraDetails);
                    }
                }
            }


            // The invoice is built only after all inserts, so it carries the final customer id.
            InvoiceData invoiceData;
            invoiceData = GenerateInvoice(payslipsOrderData);
            if (invoiceData != null)
            {
                // An anonymous object converts implicitly to ActionResult<object> and is sent as a
                // 200 response with msg and model properties.
                return new
                {
                    msg = "Invoice Created Successfully",
                    model = invoiceData
                };
            }


            return Ok(invoiceData);
        }

        /// <summary>
        /// Checks fields in a fixed order and returns at the first failure, so the client sees one
        /// message at a time. The string fields are trimmed before testing, so whitespace-only
        /// input counts as empty.
        /// </summary>
        private ActionResult<object> ValidatePayslipsOrderData(PayslipsOrderModel payslipsOrderData)
        {
            if (payslipsOrderData.orderType == 0)
            {
                return BadRequest("Please select valid order type.");
            }
            if (payslipsOrderData.customerDetails.TitleID == 0)
            {
                return BadRequest("Please select a Title!");
            }
            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.ForeName.Trim()))
            {
                return BadRequest("Please enter your ForeName!");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.Surname.Trim()))
            {
                return BadRequest("Please enter your Surname!");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.Address1.Trim()))
            {
                return BadRequest("Please enter your Home Address Line 1!");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.City.Trim()))
            {
                return BadRequest("Please enter your Home City!");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.Postcode.Trim()))
            {
                return BadRequest("Please enter your Home Post Code!");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.NINumber.Trim()))
            {
                return BadRequest("Please enter your Full National Insurance Number !");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.customerDetails.Phone.Trim()))
            {
                return BadRequest("Please enter a Phone No !");
            }

            // The phone must be at least 11 characters after trimming; the same minimum applies to
            // the fax below.
            if (payslipsOrderData.customerDetails.Phone.Trim().Length < 11)
            {
                return BadRequest("Please enter a valid Phone No !");
            }
            if (payslipsOrderData.customerDetails.Fax.Trim().Length < 11)
            {
                return BadRequest("Please enter your Fax Number !");
            }
            if (payslipsOrderData.customerDetails.Email.Trim().Length == 0)
            {
                return BadRequest("Please enter your Email Address !");
            }
            if (payslipsOrderData.customerDetails.Email.Trim().Length > 0)
            {
                if (payslipsOrderData.customerDetails.Email.Trim().IndexOf("@") > 0)
                {
                    if (payslipsOrderData.customerDetails.Email.Trim().IndexOf(".") > 0)
                    {
                        if (payslipsOrderData.customerDetails.Email.Trim().Length <= 5)
                        {
                            return BadRequest("Please enter a valid Email Address !");
                        }
                    }
                    else
                    {
                        return BadRequest("Please enter a valid Email Address !");
                    }
                }
                else
                {
                    return BadRequest("Please enter a valid Email Address !");
                }
            }
            if (payslipsOrderData.employerDetails.EmployerName.Trim().Length == 0)
            {
                return BadRequest("Please enter your Employer Name !");
            }
            // The parsed value is discarded; the conversion only serves as a parse check whose
            // exception becomes a BadRequest.
            try
            {
                var vStartDate = Convert.ToDateTime(payslipsOrderData.employerDetails.StartDate);

            }
            catch
            {
                return BadRequest("Please enter valid Job Start Date !");
            }

            if (string.IsNullOrEmpty(payslipsOrderData.employerDetails.EmployerAddress.Trim()))
            {
                return BadRequest("Please enter your Employer Address !");
            }
            if (string.IsNullOrEmpty(payslipsOrderData.employerDetails.EmployerPostcode.Trim()))
            {
                return BadRequest("Please enter your Employer Post Code !");
            }

            return Ok();
        }
        /// <summary>
        /// Looks up two order-status ids by their exact names, then picks a status update and
        /// redirect according to the payment type.
        /// </summary>
        private InvoiceData GenerateInvoice(PayslipsOrderModel payslipsOrderData)
        {
            InvoiceData invoiceData = new InvoiceData();
            var company = _siteConfigurationSettings.Value.sCompanyName.ToString();

            var Type = "";
            var RedirectString = "";
            // Stays 0 when no "New Orders" row exists, so a GOOGLE order would then be set to
            // status 0.
            int vPaidStatus = 0;

            var vOrderResults = _context.OrderStatus.Where(x => x.OrderStatusName == "New Orders").ToList();
            if (vOrderResults.Count() > 0)
            {
                vPaidStatus = Convert.ToInt16(vOrderResults.FirstOrDefault().OrderStatusId);
            }

            vOrderResults = _context.OrderStatus.Where(x => x.OrderStatusName == "Failed Orders").ToList();
            // Used as the failed-status id only when no row named "Failed Orders" is found.
            var vFailedStatus = 16;
            if (vOrderResults.Count() > 0)
            {
                vFailedStatus = Convert.ToInt16(vOrderResults.FirstOrDefault().OrderStatusId);
            }

            // Payment types are compared case-sensitively. CARD changes no status; any
            // unrecognised value leaves Type and RedirectString empty and also changes no status.
            if (payslipsOrderData.customerDetails.PaymentType == "CARD")
            {
                Type = "Invoice";
                RedirectString = "&Redirect=PayByCard.aspx";
            }

            if (payslipsOrderData.customerDetails.PaymentType == "GOOGLE")
            {
                // GOOGLE orders receive the "New Orders" status, while BANK and PPAL below receive
                // the "Failed Orders" status.
                _orderPayslipsDataProvider.UpdateOrderStatus(payslipsOrderData.customerId, vPaidStatus);
                Type = "Google";
                RedirectString = "&Redirect=SubmitOrder.aspx";
            }

            if (payslipsOrderData.customerDetails.PaymentType == "BANK")
            {
                _orderPayslipsDataProvider.UpdateOrderStatus(payslipsOrderData.customerId, vFailedStatus);
                Type = "Bank";
                RedirectString = "&Redirect=SubmitOrder.aspx";
            }

            if (payslipsOrderData.customerDetails.PaymentType == "PPAL")
            {
                _orderPayslipsDataProvider.UpdateOrderStatus(payslipsOrderData.customerId, vFailedStatus);
                Type = "PayPal";
                RedirectString = "&Redirect=SubmitOrder.aspx";
            }

            // Reference and InvoiceNumber both come from the invoice number supplied in the
            // request's activeContext; none is generated here.
            invoiceData.Reference = payslipsOrderData.activeContext.InvoiceNumber;
            invoiceData.InvoiceNumber = payslipsOrderData.activeContext.InvoiceNumber;
            invoiceData.Type = Type;
            invoiceData.RedirectString = RedirectString;
            invoiceData.Company = company;
            invoiceData.CustomerID = payslipsOrderData.customerId;

            return invoiceData;
        }
    }

    /// <summary>
    /// The response payload for a placed order. Only Reference, InvoiceNumber, Type,
    /// RedirectString, Company and CustomerID are filled by this controller; the remaining
    /// properties keep their defaults.
    /// </summary>
    public class InvoiceData
    {
        /// <summary>
        /// Left at 0.0 by GenerateInvoice, since no total is calculated here.
        /// </summary>
        public double invTotal { get; set; }
        public string Reference { get; set; }
        public string InvoiceNumber { get; set; }
        public string Type { get; set; }
        public string Company { get; set; }
        public string RedirectString { get; set; }
        public int CustomerID { get; set; }

        /// <summary>
        /// These card, payment and email fields are never assigned in this controller and serialize
        /// as null.
        /// </summary>
        public string ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
        public string sReference { get; set; }
        public string PaymentMethod { get; set; }
        public string EmailAddress { get; set; }
    }
}
