/*
 * The request body for a whole order, split into sections that the provider stores in separate
 * tables. orderType decides which item fields are stored, the two flags in otherDetails decide
 * whether delivery and additional information are stored, and customerId must hold the stored
 * customer's id before item and other details are saved.
 */
using System;
using System.Collections.Generic;

namespace TortaVex.Models
{
    public class PayslipsOrderModel
    {
        public PayslipsCustomerDetails customerDetails { get; set; }
        public PayslipsEmployerDetails employerDetails { get; set; }
        public PayslipsItemDetails itemDetails { get; set; }
        public PayslipsOtherDetails otherDetails { get; set; }
        /// <summary>
        /// Each entry carries its own CustomerID, which InsertExtraDetails reads instead of
        /// customerId.
        /// </summary>
        public List<PaySlipsExtraDetails> extraDetails { get; set; }
        /// <summary>
        /// Read by InsertItemDetails and InsertOtherDetails; InsertPayslipDetails returns the new
        /// id rather than setting it here.
        /// </summary>
        public int customerId { get; set; }
        /// <summary>
        /// Numbered like the seeded ItemTypeMaster ids; a value outside 1 to 4 stores no item row.
        /// </summary>
        public int orderType { get; set; }
        /// <summary>
        /// May arrive null; InsertPayslipDetails then creates it.
        /// </summary>
        public ActiveContext activeContext { get; set; }
    }

    public class PayslipsCustomerDetails
    {
        public int TitleID { get; set; }
        public string ForeName { get; set; }
        public string Surname { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string NINumber { get; set; }
        public string TaxCode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string OrderTakenBy { get; set; }
        public int ItemTypeID { get; set; }
        public string PaymentType { get; set; }
    }

    public class PayslipsEmployerDetails
    {
        public string EmployerName { get; set; }
        public string EmployerAddress { get; set; }
        public string EmployerPostcode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Also the source of the P45 salary for order type 4; null is stored as an empty string.
        /// </summary>
        public string AnnualSalary { get; set; }
        public int SalaryAmountTypeID { get; set; }
        public int SalaryTypeID { get; set; }
    }

    public class PayslipsItemDetails
    {
        public int Quantity { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int PayslipTypeID { get; set; }
        public int PayslipItemTypeId { get; set; }
        /// <summary>
        /// The P60 fields are stored for types 1 and 3, the P45 fields for type 4, and the five
        /// fields above for types 1 and 2.
        /// </summary>
        public string P60AnnualSalary { get; set; }
        public int P60SalaryAmountTypeID { get; set; }
        public string P60TaxOfficeName { get; set; }
        public string P60ReferrenceNumber { get; set; }
        public int P60TaxYearID { get; set; }
        public int P60ItemID { get; set; }
        public int P45SalaryAmountTypeID { get; set; }
        public string P45TaxOfficeName { get; set; }
        public string P45ReferrenceNumber { get; set; }
        public int P45ItemID { get; set; }
        public string P45DOB { get; set; }
    }

    public class PayslipsOtherDetails
    {
        /// <summary>
        /// When false, the address fields and DeliveryTypeID are not stored.
        /// </summary>
        public bool isDeliveryDetails { get; set; }
        /// <summary>
        /// When false, FaxRequired, EmailRequired and Description are not stored.
        /// </summary>
        public bool isAdditionalDetails { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public int DeliveryTypeID { get; set; }
        public bool FaxRequired { get; set; }
        public bool EmailRequired { get; set; }
        public string Description { get; set; }
    }

    public class PaySlipsExtraDetails
    {
        /// <summary>
        /// Filled by the caller; nothing in the order model copies customerId into it.
        /// </summary>
        public int CustomerID { get; set; }
        public int ExtraItemID { get; set; }
        public string Description { get; set; }
    }
}
