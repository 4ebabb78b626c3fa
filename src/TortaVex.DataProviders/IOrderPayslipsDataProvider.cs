/*
 * Declares the storage calls for a payslip order: saving the customer, employer, items, delivery
 * and extras; changing order status; writing invoices and updates from caller-built SQL; and
 * saving or completing card payments. OrderPayslipsDataProvider implements it with an Entity
 * Framework context plus raw statements.
 */
using System;
using TortaVex.Models;

namespace TortaVex.DataProviders
{
    public interface IOrderPayslipsDataProvider
    {
        int InsertPayslipDetails(PayslipsOrderModel payslipsOrderData);
        void InsertItemDetails(PayslipsOrderModel payslipsOrderData);
        void InsertOtherDetails(PayslipsOrderModel payslipsOrderData);
        void InsertExtraDetails(PaySlipsExtraDetails extraDetails);
        void UpdateOrderStatus(int customerId, int orderStatusId);
        void UpdateData(string condition, string setClause, string tableName);
        void InsertInvoice(string tableName, string columns, string parameters, string customerId, string invoice, string invoiceToPrint, string invoiceNumber, DateTime invoiceDate);
        void InsertCardDetails(InsertCardDetails cardDetails);
        void UpdateCardDetails(InsertCardDetails cardDetails);
        void InsertCardDetailsTO(InsertCardDetailsTO cardDetails);
        void UpdateCardDetailsTO(InsertCardDetailsTO cardDetails);
    }
}
