/*
 * Provides two helpers: LogHelper writes debug entries through log4net, and TerminalData builds
 * ESC/POS byte sequences for sale and return receipts. A TerminalData applies its culture to the
 * current thread when constructed. An Init method then stores the store, order, items, customer
 * and paper width in fields, and the matching Print method reads those fields to emit commands
 * through the given ICommandEmitter. The private helpers turn items, taxes and customer details
 * into text columns sized from the character width set at Init.
 */
using ESCPOS.Emitters;
using ESCPOS.Utilities;
using SymeVik.Languages;
using SymeVik.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace SymeVik.Helper
{
    public class LogHelper
    {
        /// <summary>
        /// Logs the exception at Debug level under a logger for type t, prefixed with the current
        /// time formatted by the thread's culture.
        /// </summary>
        public static void WriteLog(Type t, Exception ex)
        {
            var log = log4net.LogManager.GetLogger(t);
            DateTime d = DateTime.Now;
            d = d.ToLocalTime();
            log.Debug(d.ToString() + ":DEBUG", ex);
        }

        /// <summary>
        /// Works like the exception overload but logs a plain message after the time stamp and a
        /// colon.
        /// </summary>
        public static void WriteLog(Type t, string msg)
        {
            var log = log4net.LogManager.GetLogger(t);

            DateTime d = DateTime.Now;
            d = d.ToLocalTime();
            log.Debug(d.ToString() + ":" + msg);
        }
    }

	/// <summary>
	/// Each Init call overwrites the shared fields, so a Print method must follow the Init that
	/// matches it.
	/// </summary>
	public class TerminalData
	{
		Store _store;
		Order _order;
		List<OrderItem> _items;
		public OrderReturn _returnOrder;
		Contacts _customer;
		/// <summary>
		/// Holds the line width in characters and its fractions, fixed by the paper width: 58 mm
		/// paper gives 35, 17, 11 and 7, and 80 mm gives 48, 24, 16 and 9.
		/// </summary>
		int _characters, _halfWidth, _thirdWidth, _fifthWidth;
		private bool _isCustomer;
		/// <summary>
		/// Sets both cultures of the calling thread, and they stay set after this object is gone.
		/// Currency "C" formatting, short dates and WriteLog time stamps on that thread follow
		/// them. An unknown culture name throws CultureNotFoundException.
		/// </summary>
		public TerminalData(string culture)
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
		}
		public void OrderReceiptInit(Store store, Order order, List<OrderItem> items, Contacts customer, PaperWidth paperWidth = PaperWidth.mm58, bool isCustomer = false)
		{
			_store = store;
			_order = order;
			_items = items;
			_customer = customer;
			// Any paper width other than mm80 falls back to the 35-character layout.
			_characters = paperWidth == PaperWidth.mm80 ? 48 : 35;
			_halfWidth = _characters / 2;
			_thirdWidth = _characters / 3;
			_fifthWidth = _characters / 5;
			_isCustomer = isCustomer;
		}
		public byte[] OrderReceiptPrint(ICommandEmitter e)
		{
			#region printcommand
			// Combine joins the command arrays in the listed order, and alignment and style
			// commands act on the text after them, so reordering entries changes the printout.
			// ReceiptLogo must hold Base64 text, such as ResizeLogo returns; null or invalid text
			// throws. Two-column lines pad the label right and the value left to _halfWidth each,
			// and text longer than a half is not cut. A zero discount or shipping fee still prints
			// an empty line. The customer block appears only for a non-null customer with a
			// non-zero ContactsId.
			return ByteSplicer.Combine
				(
				 e.CenterAlign(),
				//Logo 
				e.PrintImage(Convert.FromBase64String(_store.ReceiptLogo)),
				//BlankLine 
				e.PrintLine(),
				//CenterAlign Heading 
				e.CenterAlign(),
				//NormalText 
				e.SetStyles(PrintStyle.None),
				//Store 
				e.PrintLine(_store.Name),
				//Address 
				e.PrintLine(_store.Address),
				//Phone 
				e.PrintLine(_store.Phone),
				//UnderlineText 
				e.SetStyles(PrintStyle.Underline),
				//Website 
				e.PrintLine(_store.WebSite),
				//BlankLine 
				e.PrintLine(),
				//BlankLine 
				e.PrintLine(),
				//NormalText 
				e.SetStyles(PrintStyle.None),
				//LeftAlign Order details/items 
				e.LeftAlign(),
				//Items
				e.Print(PrintItems(_items)),
				e.PrintLine(($"{Language.Order}: #" + _order.InvoiceNo).PadRight(_halfWidth) + (Language.Date + ": " + _order.Date.ToShortDateString()).PadLeft(_halfWidth)),
				//BlankLine 
				e.PrintLine(),
				e.PrintLine((Language.Subtotal + ":").PadRight(_halfWidth) + _order.Subtotal.ToString("C").PadLeft(_halfWidth)),
				e.PrintLine(_order.Discount == 0 ? "" : (Language.Discount + ":").PadRight(_halfWidth) + _order.Discount.ToString("C").PadLeft(_halfWidth)),
				e.Print(PrintTaxes(_order.Taxes)),
				e.PrintLine(_order.ShippingFee == 0 ? "" : (Language.ShippingFee + ":").PadRight(_halfWidth) + _order.ShippingFee.ToString("C").PadLeft(_halfWidth)),
				e.SetStyles(PrintStyle.Bold),
				e.PrintLine((Language.Total + ":").PadRight(_halfWidth) + _order.Total.ToString("C").PadLeft(_halfWidth)),
				//NormalText 
				e.SetStyles(PrintStyle.None),
				//BlankLine 
				e.PrintLine(),
				 e.PrintLine((Language.Payment + ":").PadRight(_halfWidth) + _order.PaidAmount.ToString("C").PadLeft(_halfWidth)),
				 e.PrintLine((Language.Change + ":").PadRight(_halfWidth) + _order.ChangeAmount.ToString("C").PadLeft(_halfWidth)),
				 e.PrintLine((Language.Due + ":").PadRight(_halfWidth) + _order.DueAmount.ToString("C").PadLeft(_halfWidth)),

				//BlankLine 
				e.PrintLine(),
				//BoldText 
				e.SetStyles(PrintStyle.Bold | PrintStyle.FontB),
				//SoldTo
				//Customer Details - this prints customer details if there is a customer associated
				//with the order.
				e.Print(_customer == null || _customer.ContactsId == 0 ? "" : Language.SOLDTO + ":\n"),
				e.SetStyles(PrintStyle.FontB),
				//Customer
				e.Print(_customer == null || _customer.ContactsId == 0 ? "" : PrintCustomer(_customer)),
				//NormalText 
				e.SetStyles(PrintStyle.None),
				e.PrintLine((Language.PayBy + ":").PadRight(_halfWidth) + (_order.Payby ?? "").PadLeft(_halfWidth)),
				//BlankLine 
				e.PrintLine(),
				e.Print(PrintTaxNo(_store.Taxes)),
				//BlankLine 
				e.PrintLine(),
				//CenterAlign Barcode/Footer 
				e.CenterAlign(),
				//Barcode Height 80 dots 
				e.SetBarcodeHeightInDots(80),
				//Barcode -HRIPosition -Below Barcode 
				e.SetBarLabelPosition(BarLabelPrintPosition.Below),
				//Barcode -Type -Code 39 
				e.PrintBarcode(BarcodeType.CODE39, _order.InvoiceNo),
				//BlankLine 
				e.PrintLine(),
				//BoldText 
				e.SetStyles(PrintStyle.Bold),
				//BlankLine 
				e.PrintLine(),
				//Footer 
				e.PrintLine(_store.FooterText),
				//BlankLine 
				e.PrintLine(),
				e.PrintLine(DateTime.Now.ToString()),
				//BlankLine 
				e.PrintLine(),
				e.SetStyles(PrintStyle.FontB),
				e.PrintLine(_isCustomer ? "********** " + Language.CUSTOMERCOPY + " **********" : ""),
				e.SetStyles(PrintStyle.None),
				//BlankLine 
				e.PrintLine()
				);
			#endregion
		}

		/// <summary>
		/// Sets _returnOrder but leaves _order untouched, and computes the same widths as
		/// OrderReceiptInit.
		/// </summary>
		public void ReturnReceiptInit(Store store, OrderReturn order, List<OrderItem> items, Contacts customer, PaperWidth paperWidth = PaperWidth.mm58,
			 bool isCustomer = false)
		{
			_store = store;
			_returnOrder = order;
			_items = items;
			_customer = customer;
			_characters = paperWidth == PaperWidth.mm80 ? 48 : 35;
			_halfWidth = _characters / 2;
			_thirdWidth = _characters / 3;
			_fifthWidth = _characters / 5;
			_isCustomer = isCustomer;
		}
		public byte[] ReturnReceiptPrint(ICommandEmitter e)
		{
			#region printcommand
			// Follows the sale layout but prints one Tax total instead of per-tax lines, shows
			// Total as the payment, and has no change, due or tax-number lines. A null Date leaves
			// only the "Date: " text.
			return ByteSplicer.Combine
					(
					 e.CenterAlign(),
					//Logo 
					e.PrintImage(Convert.FromBase64String(_store.ReceiptLogo)),
					//BlankLine 
					e.PrintLine(),
					e.SetStyles(PrintStyle.None),
				//CenterAlign Heading 
				e.CenterAlign(),
					//Store 
					e.PrintLine(_store.Name),
					//Address 
					e.PrintLine(_store.Address),
				//Phone 
				e.PrintLine(_store.Phone),
					//UnderlineText 
					e.SetStyles(PrintStyle.Underline),
				//Website 
				e.PrintLine(_store.WebSite),
				//BlankLine 
				e.PrintLine(),
				e.PrintLine(Language.ReturnItems),
				//BlankLine 
				e.PrintLine(),
					//NormalText 
					e.SetStyles(PrintStyle.None),
				//LeftAlign Order details/items 
				e.LeftAlign(),
					//Items
					e.Print(PrintItems(_items)),
					e.PrintLine(($"{Language.Order}: #" + _returnOrder.InvoiceNo).PadRight(_halfWidth) + ("Date: " + _returnOrder.Date?.ToShortDateString()).PadLeft(_halfWidth)),
					//BlankLine 
					e.PrintLine(),
					e.PrintLine((Language.Subtotal + ":").PadRight(_halfWidth) + _returnOrder.Subtotal.ToString("C").PadLeft(_halfWidth)),
					e.PrintLine(_returnOrder.Discount == 0 ? "" : (Language.Discount + ":").PadRight(_halfWidth) + _returnOrder.Discount.ToString("C").PadLeft(_halfWidth)),
					e.PrintLine((Language.Tax + ":").PadRight(_halfWidth) + _returnOrder.Tax.ToString("C").PadLeft(_halfWidth)),
					e.SetStyles(PrintStyle.Bold),
					e.PrintLine((Language.Total + ":").PadRight(_halfWidth) + _returnOrder.Total.ToString("C").PadLeft(_halfWidth)),
					//NormalText 
					e.SetStyles(PrintStyle.None),
					//BlankLine 
					e.PrintLine(),
					e.PrintLine((Language.Payment + ":").PadRight(_halfWidth) + _returnOrder.Total.ToString("C").PadLeft(_halfWidth)),
				//BlankLine 
				e.PrintLine(),
					//BoldText 
					e.SetStyles(PrintStyle.Bold | PrintStyle.FontB),
					//SoldTo
					//Customer Details - this prints customer details if there is a customer associated
					//with the order.
					e.Print(_customer == null || _customer.ContactsId == 0 ? "" : Language.SOLDTO+":\n"), 
					e.SetStyles(PrintStyle.FontB),
					//Customer
					e.Print(_customer == null || _customer.ContactsId == 0 ? "" : PrintCustomer(_customer)),
					//NormalText 
					e.SetStyles(PrintStyle.None),
					e.PrintLine((Language.PayBy + ":").PadRight(_halfWidth) + (_returnOrder.Payby ?? "").PadLeft(_halfWidth)),
					//BlankLine 
					e.PrintLine(),
					//CenterAlign Barcode/Footer 
					e.CenterAlign(),
					//Barcode Height 80 dots 
					e.SetBarcodeHeightInDots(80),
					//Barcode -HRIPosition -Below Barcode 
					e.SetBarLabelPosition(BarLabelPrintPosition.Below),
					//Barcode -Type -Code 39 
					e.PrintBarcode(BarcodeType.CODE39, _returnOrder.InvoiceNo),
				//BlankLine 
				e.PrintLine(),
					//BoldText 
					e.SetStyles(PrintStyle.Bold),
					//BlankLine 
					e.PrintLine(),
					//Footer 
					e.PrintLine(_store.FooterText),
					//BlankLine 
					e.PrintLine(),
					e.PrintLine(DateTime.Now.ToString()),
					//BlankLine 
					e.PrintLine(),
					e.SetStyles(PrintStyle.FontB),
					e.PrintLine(_isCustomer ? "********** "+ Language.CUSTOMERCOPY + " **********" : ""),
					//BlankLine 
					e.PrintLine()
					);
			#endregion
		}
		/// <summary>
		/// Returns a formatted customer name/address as a string.
		/// </summary>
		/// <param name="customer"></param>
		/// <returns></returns>
		private string PrintCustomer(Contacts customer)
		{
			// Builds indented name, address and phone lines, then the contact number zero-padded
			// to six digits, so ContactsId 42 prints as "000042".
			string temp = "";
			if (customer != null)
			{
				temp += "  " + _customer.FirstName + "\n";
				temp += "  " + _customer.Address + "\n";
				temp += "  " + _customer.Phone + "\n";
				temp += Language.CUST + "  : #" + _customer.ContactsId.ToString().PadLeft(6, '0') + "\n";
			}
			return temp;
		}
		/// <summary>
		/// Prints the Order Taxes - for businesses that charge taxes.
		/// </summary>
		/// <param name="taxes"></param>
		/// <returns></returns>
		private string PrintTaxes(List<OrderTax> taxes)
		{
			// Turns each tax into one line, with the name left-aligned in _halfWidth and the
			// amount right-aligned in the next _halfWidth. A null or empty list gives an empty
			// string.
			string temp = "";
			if (taxes == null || !taxes.Any())
				return temp;
			foreach (OrderTax t in taxes)
			{
				temp += string.Format("{0,-" + _halfWidth + "}", t.Name + ":");
				temp += string.Format("{0," + _halfWidth + "}", t.Amount.ToString("C"));
				temp += "\n";
			}
			return temp;
		}

		private string PrintTaxNo(List<Tax> taxes)
		{
			string temp = "";
			if (taxes == null || !taxes.Any())
				return temp;
			foreach (Tax t in taxes)
			{
				// Lists only taxes with a non-blank Number, one "Name: Number" line each.
				if (!String.IsNullOrWhiteSpace(t.Number))
					temp += $"{t.Name}: {t.Number}\n";
			}
			return temp;
		}
		/// <summary>
		/// Prints the Order Items: the item name on one line, then quantity,
		/// price and discount with the subtotal aligned to the right.
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		private string PrintItems(List<OrderItem> items)
		{
			string temp = "";
			// items must not be null, since the loop runs over it directly. Each item adds a name
			// line, a detail line and a blank line.
			foreach (OrderItem i in items)
			{
				temp+= i.Name;
				temp += "\n";
				string unit = string.IsNullOrEmpty(i.Unit) ? "ea" : i.Unit;
				// RetailPrice uses default number formatting, while discount and subtotal use the
				// culture's currency format.
				string price =Language.Qty+ $":{i.Quantity}, " + Language.Price + $":{i.RetailPrice} / {unit}";
				if (i.Discount > 0)
					price += ", - " + i.Discount.ToString("C");
				// The subtotal is right-aligned in what the detail text leaves of the line: on
				// 35-character paper a 21-character detail leaves 14, so the subtotal ends at
				// column 35. A detail longer than the line makes padLength negative, and the
				// format then left-aligns the subtotal.
				int padLength = _characters - price.Length;
					temp += string.Format("{0, -" + price.Length + "}", price) +string.Format("{0, " + padLength + "}",i.Subtotal.ToString("C")); 
						temp += "\n";
				temp += "\n";
			}
			return temp;
		}
		/// <summary>
		/// Returns the longest prefix whose UTF-8 encoding fits in byteLimit bytes, counting chars
		/// one by one. For "héllo" with a limit of 3, h adds 1 and é adds 2, then l would reach 4,
		/// so "hé" is returned.
		/// </summary>
		private string SubstringWithinUtf8Limit(string text, int byteLimit)
		{
			var byteCount = 0;
			var oneChar = new char[1];

			for (var i = 0; i < text.Length; i++)
			{
				oneChar[0] = text[i];
				byteCount += Encoding.UTF8.GetByteCount(oneChar);
				if (byteCount > byteLimit)
				{
					return text.Substring(0, i);
				}
			}
			return text;
		}
	}
}
