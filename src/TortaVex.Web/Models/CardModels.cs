/*
 * Request and answer shapes for the two card pages. PayByCard pays for an order just placed, keyed
 * by customer, and Payments pays against an earlier order number. Both requests take the card
 * form's fields from CardRequestModel. When the gateway asks for 3-D Secure, the answer carries
 * ACSURL, PaREQ, TermURL and CrossReference, which the tests read in camel case as acsurl and
 * paREQ. The client then comes back with PaRES and that CrossReference through
 * PayByCardRequestModel or PaymentsDataRequestModel.
 */
using System.Collections.Generic;
using TortaVex.Models;
using TortaVex.Models.Entities;

namespace TortaVex.Web.Models
{
    // The card form's fields, as PayByCard and Payments read them.
    public class CardRequestModel
    {
        public int CardTypeId { get; set; }
        public string CardType { get; set; }
        public string CardHolderName { get; set; }
        public string CardHolderAddress { get; set; }
        public string CardHolderAddress2 { get; set; }
        public string CardHolderCity { get; set; }
        public string CardHolderPostCode { get; set; }
        public string CardNumber { get; set; }
        public string ExpiryMonth { get; set; }
        public string ExpiryYear { get; set; }
        /// <summary>
        /// The tests send the placeholders [Month] and [Year] here. With a card type that needs an
        /// issue date, [Year] still gets the Issue Year error.
        /// </summary>
        public string IssueMonth { get; set; }
        public string IssueYear { get; set; }
        public string CardIssue { get; set; }
        public string SecurityCode { get; set; }
        public string OrderNumber { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class PayByCardRequestModel : CardRequestModel
    {
        public string CustomerID { get; set; }
        public decimal amt { get; set; }
        /// <summary>
        /// Absent on the first submit. It is set, with CrossReference, when the client returns from
        /// 3-D Secure to paybycarddata.
        /// </summary>
        public string PaRES { get; set; }
        public string CrossReference { get; set; }
    }

    public class PayByCardResponseModel
    {
        public string lblItems { get; set; }
        public List<CardTypeMaster> cardTypes { get; set; }
        public string errorMessage { get; set; }
        public string redirectUrl { get; set; }
        public string ACSURL { get; set; }
        public string PaREQ { get; set; }
        public string TermURL { get; set; }
        public string CrossReference { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class PaymentsRequestModel : CardRequestModel
    {
        public string Email { get; set; }
        public string OrderTakenBy { get; set; }
        /// <summary>
        /// Sent as text such as 20.00, which the tests find stored as a TotalPrice of 20.0.
        /// </summary>
        public string Amount { get; set; }
    }

    public class PaymentsResponseModel
    {
        /// <summary>
        /// Null when the payment went through. Otherwise it holds the gateway's message or the
        /// form's errors.
        /// </summary>
        public string lblError { get; set; }
        public string redirectUrl { get; set; }
        public string ACSURL { get; set; }
        public string PaREQ { get; set; }
        public string TermURL { get; set; }
        public string CrossReference { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class PaymentsDataRequestModel
    {
        public string CustomerID { get; set; }
        public string OrderNumber { get; set; }
        public string PaRES { get; set; }
        public string CrossReference { get; set; }
        public string email { get; set; }
        public ActiveContext activeContext { get; set; }
    }

    public class PaymentsDataResponseModel
    {
        public string OrderNumber { get; set; }
        public List<CardTypeMaster> CardTypes { get; set; }
        public string lblError { get; set; }
        public string redirectUrl { get; set; }
        public ActiveContext activeContext { get; set; }
    }
}
