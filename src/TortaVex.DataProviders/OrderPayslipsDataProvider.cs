/*
 * Writes a payslip order into the database through one Entity Framework context, a few tables per
 * call, saving at the end of each call. InsertPayslipDetails creates the customer row, returns its
 * generated id and turns that id into the invoice number in activeContext. It does not write the
 * id into payslipsOrderData.customerId, yet InsertItemDetails and InsertOtherDetails read it from
 * there, so the caller has to copy it across in between. Card payments are kept either by customer
 * (CardDetails) or by order number (CardDetailsTO), each through one copy helper, so insert and
 * update write the same columns. UpdateData and InsertInvoice instead run SQL text assembled from
 * their string arguments through Execute.
 */
using System;
using System.Data.Common;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TortaVex.Models;
using TortaVex.Models.Entities;

namespace TortaVex.DataProviders
{
    public class OrderPayslipsDataProvider : IOrderPayslipsDataProvider
    {
        /// <summary>
        /// Shared by every method, so each SaveChanges commits whatever this context has tracked so
        /// far, not only the rows the current method added.
        /// </summary>
        private readonly Renberel_TortavexContext _context;

        public OrderPayslipsDataProvider(Renberel_TortavexContext context)
        {
            _context = context;
        }

        // Stores the customer and the employer, and gives the order its number: "ZN" and the customer id in six digits.
        public int InsertPayslipDetails(PayslipsOrderModel payslipsOrderData)
        {
            var customer = payslipsOrderData.customerDetails;
            // Address2 is the only customer field turned from null into an empty string; the rest
            // are copied as given, null included.
            var customerMaster = new CustomerMaster
            {
                TitleId = customer.TitleID,
                Forename = customer.ForeName,
                Surname = customer.Surname,
                Address1 = customer.Address1,
                Address2 = customer.Address2 ?? string.Empty,
                City = customer.City,
                Postcode = customer.Postcode,
                Ninumber = customer.NINumber,
                Taxcode = customer.TaxCode,
                Phone = customer.Phone,
                Fax = customer.Fax,
                Email = customer.Email,
                OrderTakenBy = customer.OrderTakenBy
            };
            _context.CustomerMaster.Add(customerMaster);
            // Saved on its own so that CustomerId holds the database-generated key before the
            // employer row and the invoice number use it; the two saves are separate, so a failing
            // employer save leaves the customer row stored.
            _context.SaveChanges();

            var employer = payslipsOrderData.employerDetails;
            // The employer row refers to the customer only through the CustomerId value; a null
            // AnnualSalary is stored as an empty string.
            _context.EmployerMaster.Add(new EmployerMaster
            {
                CustomerId = customerMaster.CustomerId,
                EmployerName = employer.EmployerName,
                EmployerAddress = employer.EmployerAddress,
                EmployerPostcode = employer.EmployerPostcode,
                StartDate = employer.StartDate,
                EndDate = employer.EndDate,
                AnnualSalary = employer.AnnualSalary ?? string.Empty,
                SalaryAmountTypeId = employer.SalaryAmountTypeID,
                SalaryTypeId = employer.SalaryTypeID
            });
            _context.SaveChanges();

            // A request may arrive without a context, so one is created to give the invoice number
            // somewhere to go.
            if (payslipsOrderData.activeContext == null)
            {
                payslipsOrderData.activeContext = new ActiveContext();
            }
            // Example: CustomerId 42 gives "ZN000042"; the format pads but never cuts, so 1234567
            // gives "ZN1234567".
            payslipsOrderData.activeContext.InvoiceNumber = "ZN" + customerMaster.CustomerId.ToString("000000");
            return customerMaster.CustomerId;
        }

        // Order types: 1 payslips and P60, 2 payslips, 3 P60, 4 P45.
        public void InsertItemDetails(PayslipsOrderModel payslipsOrderData)
        {
            // itemDetails is read in every branch below, so it must be non-null for order types 1
            // to 4; any other orderType adds no row and the final SaveChanges still runs.
            var item = payslipsOrderData.itemDetails;
            // Type 1 matches both this branch and the next, so a combined order writes one payslip
            // row and one P60 row.
            if (payslipsOrderData.orderType == 1 || payslipsOrderData.orderType == 2)
            {
                _context.PayslipDetails.Add(new PayslipDetails
                {
                    CustomerId = payslipsOrderData.customerId,
                    Quantity = item.Quantity,
                    FromDate = item.FromDate,
                    ToDate = item.ToDate,
                    PayslipTypeId = item.PayslipTypeID,
                    PayslipItemTypeId = item.PayslipItemTypeId
                });
            }
            if (payslipsOrderData.orderType == 1 || payslipsOrderData.orderType == 3)
            {
                _context.P60details.Add(new P60details
                {
                    CustomerId = payslipsOrderData.customerId,
                    AnnualSalary = item.P60AnnualSalary ?? string.Empty,
                    SalaryAmountTypeId = item.P60SalaryAmountTypeID,
                    TaxOfficeName = item.P60TaxOfficeName,
                    ReferrenceNumber = item.P60ReferrenceNumber,
                    TaxYearId = item.P60TaxYearID,
                    P60itemId = item.P60ItemID
                });
            }
            if (payslipsOrderData.orderType == 4)
            {
                // The P45 salary is taken from employerDetails, not from itemDetails as the P60
                // salary is, so employerDetails must be set for type 4.
                _context.P45details.Add(new P45details
                {
                    CustomerId = payslipsOrderData.customerId,
                    AnnualSalary = payslipsOrderData.employerDetails.AnnualSalary ?? string.Empty,
                    SalaryAmountTypeId = item.P45SalaryAmountTypeID,
                    TaxOfficeName = item.P45TaxOfficeName,
                    ReferrenceNumber = item.P45ReferrenceNumber,
                    P45itemId = item.P45ItemID,
                    Dob = item.P45DOB
                });
            }
            // One save covers whichever of the three rows were added.
            _context.SaveChanges();
        }

        public void InsertOtherDetails(PayslipsOrderModel payslipsOrderData)
        {
            var other = payslipsOrderData.otherDetails;
            // otherDetails must not be null; each flag decides whether its section is stored, and
            // with both false the call only saves.
            if (other.isDeliveryDetails)
            {
                _context.DeliveryDetails.Add(new DeliveryDetails
                {
                    CustomerId = payslipsOrderData.customerId,
                    FullName = other.FullName,
                    Address1 = other.Address1,
                    Address2 = other.Address2 ?? string.Empty,
                    City = other.City,
                    Postcode = other.Postcode,
                    DeliveryTypeId = other.DeliveryTypeID
                });
            }
            if (other.isAdditionalDetails)
            {
                // FaxRequired and EmailRequired are plain bools in the request, so the nullable
                // columns receive true or false from here, never null.
                _context.AdditionalInformation.Add(new AdditionalInformation
                {
                    CustomerId = payslipsOrderData.customerId,
                    FaxRequired = other.FaxRequired,
                    EmailRequired = other.EmailRequired,
                    Description = other.Description ?? string.Empty
                });
            }
            _context.SaveChanges();
        }

        public void InsertExtraDetails(PaySlipsExtraDetails extraDetails)
        {
            // Stores one extra per call; the customer comes from extraDetails.CustomerID, so every
            // entry of a list of extras needs its own call with that id already filled.
            _context.ExtraDetails.Add(new ExtraDetails
            {
                CustomerId = extraDetails.CustomerID,
                ExtraItemId = extraDetails.ExtraItemID,
                Description = extraDetails.Description
            });
            _context.SaveChanges();
        }

        public void UpdateOrderStatus(int customerId, int orderStatusId)
        {
            // Single throws if no customer, or more than one, has this id; only OrderStatusId
            // changes.
            var customerMaster = _context.CustomerMaster.Single(x => x.CustomerId == customerId);
            customerMaster.OrderStatusId = orderStatusId;
            _context.SaveChanges();
        }

        public void UpdateData(string condition, string setClause, string tableName)
        {
            // Built as UPDATE, table, SET clause, WHERE clause, with no parameters bound:
            // tableName "CustomerMaster", setClause "OrderStatusId = 16" and condition "CustomerId
            // = 5" run "UPDATE CustomerMaster SET OrderStatusId = 16 WHERE CustomerId = 5".
            Execute("UPDATE " + tableName + " SET " + setClause + " WHERE " + condition);
        }

        public void InsertInvoice(string tableName, string columns, string parameters, string customerId, string invoice, string invoiceToPrint, string invoiceNumber, DateTime invoiceDate)
        {
            // The column list and placeholder list come from the caller; the placeholders have to
            // use the five names bound here, and all five are added whether the statement uses
            // them or not.
            Execute("INSERT INTO " + tableName + " (" + columns + ") VALUES (" + parameters + ")",
                ("@CustomerID", customerId), ("@Invoice", invoice), ("@InvoiceNumber", invoiceNumber), ("@InvoiceDate", invoiceDate), ("@InvoiceToPrint", invoiceToPrint));
        }

        public void InsertCardDetails(InsertCardDetails cardDetails)
        {
            // CustomerId is set only here; CopyCard leaves it alone, so an update keeps the row's
            // customer.
            var row = new CardDetails { CustomerId = cardDetails.CustomerID };
            CopyCard(cardDetails, row);
            _context.CardDetails.Add(row);
            _context.SaveChanges();
        }

        public void UpdateCardDetails(InsertCardDetails cardDetails)
        {
            // Overwrites the first card row found for the customer; First throws if the customer
            // has none.
            CopyCard(cardDetails, _context.CardDetails.First(x => x.CustomerId == cardDetails.CustomerID));
            _context.SaveChanges();
        }

        public void InsertCardDetailsTO(InsertCardDetailsTO cardDetails)
        {
            // OrderDate is stamped only on insert, since CopyCardTO never touches it, and
            // UpdateCardDetailsTO orders by it to find the newest row.
            var row = new CardDetailsTo { OrderDate = DateTime.Now };
            CopyCardTO(cardDetails, row);
            _context.CardDetailsTo.Add(row);
            _context.SaveChanges();
        }

        // Completes the newest payment of the order that waits for the card issuer's authentication.
        public void UpdateCardDetailsTO(InsertCardDetailsTO cardDetails)
        {
            // Only rows whose TransactionNumber is exactly that text count as waiting; CopyCardTO
            // then replaces TransactionNumber with the caller's value, so the completed row leaves
            // this search unless the same text is passed again. First throws when the order has no
            // waiting row.
            CopyCardTO(cardDetails, _context.CardDetailsTo
                .Where(x => x.OrderNumber == cardDetails.OrderNumber && x.TransactionNumber == "Issuer authentication required")
                .OrderByDescending(x => x.OrderDate).First());
            _context.SaveChanges();
        }

        /// <summary>
        /// Copies every card field but the key and CustomerId, for both insert and update.
        /// </summary>
        private static void CopyCard(InsertCardDetails from, CardDetails to)
        {
            to.CardTypeId = from.CardTypeID;
            to.FullName = from.FullName;
            to.Address1 = from.Address1;
            // Null Address2 becomes an empty string here, while CopyCardTO stores it as given.
            to.Address2 = from.Address2 ?? string.Empty;
            to.City = from.City;
            to.Postcode = from.Postcode;
            to.CardNumber = from.CardNumber;
            to.SecurityCode = from.SecurityCode;
            to.ExpiryMonth = from.ExpiryMonth;
            to.ExpiryYear = from.ExpiryYear;
            to.IssueNumber = from.IssueNumber;
            to.IssueMonth = from.IssueMonth;
            to.IssueYear = from.IssueYear;
            to.TotalPrice = from.TotalPrice;
            to.TransactionNumber = from.TransactionNumber;
        }

        /// <summary>
        /// Copies the order fields and every card field, leaving the key and OrderDate as the row
        /// has them.
        /// </summary>
        private static void CopyCardTO(InsertCardDetailsTO from, CardDetailsTo to)
        {
            to.OrderNumber = from.OrderNumber;
            to.OrderTakenBy = from.OrderTakenBy;
            to.Email = from.Email;
            to.CardTypeId = from.CardTypeID;
            to.FullName = from.FullName;
            to.Address1 = from.Address1;
            to.Address2 = from.Address2;
            to.City = from.City;
            to.Postcode = from.Postcode;
            to.CardNumber = from.CardNumber;
            to.SecurityCode = from.SecurityCode;
            to.ExpiryMonth = from.ExpiryMonth;
            to.ExpiryYear = from.ExpiryYear;
            to.IssueNumber = from.IssueNumber;
            to.IssueMonth = from.IssueMonth;
            to.IssueYear = from.IssueYear;
            to.TotalPrice = from.TotalPrice;
            to.TransactionNumber = from.TransactionNumber;
        }

        // Runs a statement as the callers write it, with its named parameters bound to their values.
        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            DbConnection connection = _context.Database.GetDbConnection();
            // Opened through the context on the context's own connection, and closed in finally so
            // a failing statement still releases it.
            _context.Database.OpenConnection();
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var (name, value) in parameters)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = name;
                        // ADO.NET treats a parameter whose Value is null as not supplied, so a
                        // null argument is swapped for DBNull to reach the database as SQL NULL.
                        parameter.Value = value ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                _context.Database.CloseConnection();
            }
        }
    }
}
