/*
 * Plain data classes with auto-properties and no behaviour, grouping the values that reports
 * carry: invoice parts, contact and total summaries, top-sales rows, customer credits, daily sales
 * and return sums, and work records with sign-in and sign-out times.
 */
using SymeVik.Model;
using System;

namespace SymeVik.Report
{
    /// <summary>
    /// Bundles the store, order, invoice and customer contact, so one object carries all the parts
    /// of a single invoice.
    /// </summary>
    public class InvoiceReport
    {
        public Store Store { get; set; }
        public Order Order { get; set; }
        public Invoice Invoice { get; set; }
        public Contacts Customer { get; set; }
    }

    public class ContactsReport
    {
        public int Total { get; set; }
        public string Time { get; set; }
        public string Header { get; set; }
    }

    /// <summary>
    /// All money figures are decimal, so base-ten amounts stay exact; nothing here computes Due or
    /// Total from the others.
    /// </summary>
    public class TotalReport
    {
        public decimal Subtotal { get; set; }
        public decimal Discount { get; set; }
        public decimal Tax { get; set; }
        public decimal Total { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal Due { get; set; }
    }

    /// <summary>
    /// Amount and Quantity each have a matching rate field; the quantity pair is double rather than
    /// decimal, so fractional counts fit.
    /// </summary>
    public class SalesTop
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountRate { get; set; }
        public double Quantity { get; set; }
        public double QuantityRate { get; set; }
    }

    public class CustomerCredit
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public int ContactsId { get; set; }
        public string Name { get; set; }
        public string OrderID { get; set; }
        public decimal Credit { get; set; }
        public string Description { get; set; }
    }

    public class GeneralLedger
    {
        public DateTime Date { get; set; }
        public decimal Sales { get; set; }
        public decimal Return { get; set; }
    }

    public class WorkRecord
    {
        public string Username { get; set; }
        public DateTime Date { get; set; }
        public DateTime IN { get; set; }
        public DateTime OUT { get; set; }
        public DateTime Hours { get; set; }
    }
}
