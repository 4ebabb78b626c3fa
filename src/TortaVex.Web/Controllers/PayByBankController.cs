/*
 * Serves two POST endpoints for a pay-by-bank step. getdata builds an HTML purchase summary from
 * the comma-separated item lists in the request's context. submitbankdetail sets the customer's
 * order status to the "New Orders" status through the payslips data provider. Both return the
 * request's context unchanged alongside their result.
 */
using System;
using System.Linq;
using TortaVex;
using TortaVex.DataProviders;
using TortaVex.Models;
using TortaVex.Models.Entities;
using TortaVex.Web.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MimeKit;

namespace TortaVex.Web.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PayByBankController : ControllerBase
    {
        private readonly Renberel_TortavexContext _context;
        private readonly IOrderPayslipsDataProvider _orderPayslipsDataProvider;

        public PayByBankController(Renberel_TortavexContext context, IOrderPayslipsDataProvider orderPayslipsDataProvider)
        {
            _context = context;
            _orderPayslipsDataProvider = orderPayslipsDataProvider;
        }

        [HttpPost("getdata")]
        public ActionResult<object> GetData(
            PayByBankDataRequestModel payByBankDataRequestModel)
        {
            PayByBankDataResponseModel response = new PayByBankDataResponseModel();

            // The three lists are matched by position, and the loop runs over qtys, so descs and
            // amts need at least as many entries or indexing throws; "2,1" with "Cake,Tart" and
            // "10,5" yields "2 Cake 10" and "1 Tart 5".
            string[] qtys = payByBankDataRequestModel.activeContext.ItemsQty.Split(',');
            string[] descs = payByBankDataRequestModel.activeContext.ItemsDesc.Split(',');
            string[] amts = payByBankDataRequestModel.activeContext.ItemsAmt.Split(',');
            response.lblItems = "<strong>You have purchased " + payByBankDataRequestModel.activeContext.ItemsTotalQty + " item(s) </strong><br /> ";
            for (int i = 0; i < qtys.Length; i++)
            {
                response.lblItems = response.lblItems + qtys[i] + " " + descs[i] + " " + amts[i] + " <br /> ";
            }
            // The "0.00" format always shows two decimals, so a total of 12.5 prints as £12.50.
            response.lblItems = response.lblItems + "<strong> Total Amount Payable: £" + Convert.ToDecimal(payByBankDataRequestModel.activeContext.invTotal).ToString("0.00") + "</strong>";

            response.activeContext = payByBankDataRequestModel.activeContext;
            return Ok(response);
        }

        [HttpPost("submitbankdetail")]
        public ActionResult<object> SubmitBankDetail(
            PayByBankRequestModel payByBankRequestModel)
        {
            PayByBankResponseModel response = new PayByBankResponseModel();

            try
            {
                OrderStatus orderStatus;
                orderStatus = _context.OrderStatus.Where(x => x.OrderStatusName == "New Orders").FirstOrDefault();
                // Falls back to id 1 when no "New Orders" row exists or its id is not positive.
                int newOrderStatusId = 1;
                if (orderStatus != null && orderStatus.OrderStatusId > 0)
                {
                    newOrderStatusId = orderStatus.OrderStatusId;
                }
                // A CustomerID that cannot convert, or a failure in the provider, is caught below
                // and returned as a 400.
                int customerid = Convert.ToInt32(payByBankRequestModel.activeContext.CustomerID);
                _orderPayslipsDataProvider.UpdateOrderStatus(customerid, newOrderStatusId);
            }
            catch
            {
                return BadRequest("Couldn't update the order status");
            }

            // Relative target the client redirects to after a successful update.
            response.redirectUrl = "Success?bank=1";
            response.activeContext=payByBankRequestModel.activeContext;
            return Ok(response);
        }
    }
}
