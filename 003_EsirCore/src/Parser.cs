/*
 * Reads one command file through the lexer by recursive descent and returns the matching request
 * object. Parse calls Command, which consumes the command token and its fields into private state.
 * Parse then requires end of input, so no trailing lines are allowed, and builds the result from
 * that state according to the command token. Each step decides by peeking at NextToken: Match
 * consumes a token only when it is the one wanted, and Expect turns a miss into a ParserException.
 * Sections whose fields may come in any order are read by rescanning a token list until a pass
 * matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using Esir.Api;
using Esir.Api.Invoice;
using Esir.Api.Sdc;

namespace Esir.Core;

public class Parser
{
	/// <summary>
	/// These token lists define which fields each section accepts; for the report commands they
	/// also define which fields must all be present.
	/// </summary>
	private static List<Token> PERIODIC_REPORT_FILEDS = new()
	{
		Token.DateFrom, Token.DateTo
	};

	private static List<Token> CASHIER_REPORT_FILEDS = new()
	{
		Token.DateFrom, Token.DateTo, Token.Cashier
	};

	private static List<Token> PERIODIC_ITEMS_SOLD_REPORT_FILEDS = new()
	{
		Token.DateFrom, Token.DateTo
	};
	/// <summary>
	/// Header fields are stored as raw text; InvoiceDoc decides later which of them are required.
	/// </summary>
	private static List<Token> INVOICE_HEADER_FIELDS = new()
	{
		Token.PosDateTime, Token.CachierId, Token.BuyerId, Token.BuyerCostCenterId, Token.InvoiceType,
		Token.TransactionType, Token.InvoiceNumber, Token.RefDocNumber, Token.GenerateQRCode, Token.GenerateJournal,
		Token.RefDocDateTime, Token.AcceptLanguages, Token.RequestId, Token.AdvPaymentAmount,
		Token.AdvPaymentTaxAmount, Token.TotalPaidAmount
	};
	private static List<Token> INVOICE_ITEM_FIELDS = new()
	{
		Token.ItemGtin, Token.ItemName, Token.ItemQuantity, Token.ItemPrice, Token.ItemLabels, Token.ItemTotalAmount,
		Token.ItemCode, Token.ItemUnit
	};
	private static List<Token> IMPORT_ITEM_FIELDS = new()
	{
		Token.ItemGtin, Token.ItemName, Token.ItemPrice, Token.ItemLabels, Token.ItemCode, Token.ItemUnit, Token.ItemExternalId
	};
	private static List<Token> INVOICE_PAYMENT_FIELDS = new()
	{
		Token.PaymentAmount, Token.PaymentType
	};

	private InvoiceDoc _InvoiceDoc;
	private ImportItemsDoc _ImportItemsDoc;
	private string _Pin;
	private string _RequestId;
	private List<string> _DeleteItemsCodes;
	private Lexer _Lexer;
	private Token _CommandToken;
	private object _ParsingResult;

	private DateTime? _DateFrom;
	/// <summary>
	/// Shared by the periodic report and the periodic items report; a parse handles a single
	/// command, so the two never fill it together.
	/// </summary>
	private Dictionary<Token, DateTime> _PeriodicReportFileds = new();
	/// <summary>
	/// Values are boxed, DateTime for the two dates and string for the cashier, and cast back when
	/// the request is built.
	/// </summary>
	private Dictionary<Token, object> _CashierReportFileds = new();

	public Parser(Stream stream)
	{
		_Lexer = new Lexer(stream);
	}
#pragma warning disable CS8603
	/// <summary>
	/// The switch relies on Command having filled the state for the chosen command; for example,
	/// PrintPeriodicReport reads both dates from the dictionary, which ParsePeriodicReport has
	/// already checked for presence.
	/// </summary>
	public object Parse()
	{
		try
		{
			Command();
			// Any known token left after the command's fields, such as a second command or a field
			// from another section, fails here because the next token is not Eof.
			Expect(Token.Eof);
			switch (_CommandToken)
			{
				case Token.IssueInvoice:
					_ParsingResult = _InvoiceDoc.CreateRequest();
					break;
				case Token.Attention:
					_ParsingResult = new Attention();
					break;
				case Token.GetStatus:
					_ParsingResult = new GetEsirStatus();
					break;
				case Token.VerifyPIN:
					_ParsingResult = new VerifyPin()
					{
						VPIN = _Pin,
					};
					break;
				case Token.GetLastSignedInvoice:
					_ParsingResult = new GetLastSignedInvoice()
					{
						RequestId = _RequestId,
					};
					break;
				case Token.GetAllTaxRates:
					_ParsingResult = new GetAllTaxRates();
					break;
				case Token.GetCurrentTaxRates:
					_ParsingResult = new GetCurrentTaxRates();
					break;
				case Token.ImportItems:
					_ParsingResult = _ImportItemsDoc.CreateRequest();
					break;
				case Token.DeleteItems:
					_ParsingResult = new DeleteItems
					{
						ItemCodes = _DeleteItemsCodes?.ToArray()
					};
					break;
				case Token.PrintDailyReport:
					// _DateFrom has a value here, because Command throws for a blank or malformed
					// date.
					_ParsingResult = new PrintDailyReport
					{
						DateFrom = _DateFrom.Value,
					};
					break;
				case Token.PrintPeriodicReport:
					_ParsingResult = new PrintPeriodicReport
					{
						DateFrom = _PeriodicReportFileds[Token.DateFrom],
						DateTo = _PeriodicReportFileds[Token.DateTo],
					};
					break;
				case Token.PrintCashierReport:
					_ParsingResult = new CashierReportParameters
					{
						DateFrom = (DateTime)_CashierReportFileds[Token.DateFrom],
						DateTo = (DateTime)_CashierReportFileds[Token.DateTo],
						CashierName = (string)_CashierReportFileds[Token.Cashier],
					};
					break;
				case Token.GetPeriodicItemsReport:
					_ParsingResult = new ItemsReport
					{
						DateFrom = _PeriodicReportFileds[Token.DateFrom],
						DateTo = _PeriodicReportFileds[Token.DateTo],
					};
					break;
				case Token.CashDrawerKickOut:
					_ParsingResult = new CashDrawerKickOut();
					break;
				default:
					_ParsingResult = null;
					break;
			}
		}
		catch
		{
			throw;
		}
		return _ParsingResult;
	}
#pragma warning restore CS8603
	/// <summary>
	/// Tries each command token in turn against the first line; only the first matching branch
	/// runs, and its helper consumes that command's fields.
	/// </summary>
	private void Command()
	{
		if (Match(Token.IssueInvoice))
		{
			_CommandToken = Token.IssueInvoice;
			_InvoiceDoc = new InvoiceDoc();
			Invoice();
		}
		else if (Match(Token.Attention))
		{
			_CommandToken = Token.Attention;
		}
		else if (Match(Token.GetStatus))
		{
			_CommandToken = Token.GetStatus;
		}
		else if (Match(Token.VerifyPIN))
		{
			_CommandToken = Token.VerifyPIN;
			// The PIN, like the request id below, is taken raw from the value column, untrimmed.
			Expect(Token.Pin);
			_Pin = _Lexer.CurrentValue;
		}
		else if (Match(Token.GetLastSignedInvoice))
		{
			_CommandToken = Token.GetLastSignedInvoice;
			Expect(Token.RequestId);
			_RequestId = _Lexer.CurrentValue;
		}
		else if (Match(Token.GetCurrentTaxRates))
		{
			_CommandToken = Token.GetCurrentTaxRates;
		}
		else if (Match(Token.GetAllTaxRates))
		{
			_CommandToken = Token.GetAllTaxRates;
		}
		else if (Match(Token.ImportItems))
		{
			_CommandToken = Token.ImportItems;
			_ImportItemsDoc = new ImportItemsDoc();
			ParseImportItems();
		}
		else if (Match(Token.DeleteItems))
		{
			_CommandToken = Token.DeleteItems;
			ParseDeleteItemsCodes();
		}
		else if (Match(Token.PrintDailyReport))
		{
			_CommandToken = Token.PrintDailyReport;
			Expect(Token.DateFrom);
			// ParseDate returns true with null for a blank value, so the null check is what
			// rejects an empty date.
			if (!ParseDate(_Lexer.CurrentValue, out _DateFrom) || _DateFrom == null)
			{
				throw new ParserException("PrintDailyRreport: Invalid date format");
			}
		}
		else if (Match(Token.PrintPeriodicReport))
		{
			_CommandToken = Token.PrintPeriodicReport;
			ParsePeriodicReport();
		}
		else if (Match(Token.PrintCashierReport))
		{
			_CommandToken = Token.PrintCashierReport;
			ParseCashierReport();
		}
		else if (Match(Token.GetPeriodicItemsReport))
		{
			_CommandToken = Token.GetPeriodicItemsReport;
			ParseGetPeriodicItemsReport();
		}
		else if (Match(Token.CashDrawerKickOut))
		{
			_CommandToken = Token.CashDrawerKickOut;
		}
		else
		{
			throw new ParserException("Invalid file format: Command type expected");
		}
	}
	/// <summary>
	/// The invoice sections must come in this order: header, items, payments, then the optional
	/// text before and text after.
	/// </summary>
	private void Invoice()
	{
		InvoiceHeader();
		InvoiceItems();
		InvoicePayments();
		InvoiceTextBefore();
		InvoiceTextAfter();
	}

	/// <summary>
	/// The field list is rescanned until a full pass matches nothing, so fields may come in any
	/// order. A repeated date throws on Dictionary.Add. A date that is empty or fails to parse is
	/// consumed but not stored, and a date not stored is a ParserException.
	/// </summary>
	private void ParsePeriodicReport()
	{
		bool found;
		do
		{
			found = false;
			foreach (var token in PERIODIC_REPORT_FILEDS)
			{
				var foundToken = Match(token);
				if (foundToken && ParseDate(_Lexer.CurrentValue,out DateTime? value) && value.HasValue)
				{
					_PeriodicReportFileds.Add(token,value.Value);
				}
				found |= foundToken;
			}
		} while (found);
		if (!PERIODIC_REPORT_FILEDS.All(_PeriodicReportFileds.ContainsKey))
		{
			throw new ParserException("PrintPeriodicReport: Invalid or missing date");
		}
	}
	/// <summary>
	/// Uses the same scan as ParsePeriodicReport and stores into the shared dictionary, with the
	/// same rules for duplicate and missing dates.
	/// </summary>
	private void ParseGetPeriodicItemsReport()
	{
		bool found;
		do
		{
			found = false;
			foreach (var token in PERIODIC_ITEMS_SOLD_REPORT_FILEDS)
			{
				var foundToken = Match(token);
				if (foundToken && ParseDate(_Lexer.CurrentValue, out DateTime? value) && value.HasValue)
				{
					_PeriodicReportFileds.Add(token, value.Value);
				}
				found |= foundToken;
			}
		} while (found);
		if (!PERIODIC_ITEMS_SOLD_REPORT_FILEDS.All(_PeriodicReportFileds.ContainsKey))
		{
			throw new ParserException("GetPeriodicItemsReport: Invalid or missing date");
		}
	}
	/// <summary>
	/// Works like ParsePeriodicReport, but the cashier value is stored as given, even when blank,
	/// while the dates must parse; a repeated field throws on Add.
	/// </summary>
	private void ParseCashierReport()
	{
		bool found;
		do
		{
			found = false;
			foreach (var token in CASHIER_REPORT_FILEDS)
			{
				var foundToken = Match(token);
				if (foundToken && token == Token.Cashier)
				{
					_CashierReportFileds.Add(Token.Cashier, (object)_Lexer.CurrentValue);
				}
				else if (foundToken && ParseDate(_Lexer.CurrentValue, out DateTime? value) && value.HasValue)
				{
					_CashierReportFileds.Add(token, (object)value.Value);
				}
				found |= foundToken;
			}
		} while (found);
		if (!CASHIER_REPORT_FILEDS.All(_CashierReportFileds.ContainsKey))
		{
			throw new ParserException("PrintCashierReport: Invalid or missing date or cashier");
		}
	}

	private void InvoiceHeader()
	{
		Expect(Token.Header);
		InvoiceHeaderFields();
	}
	/// <summary>
	/// Header fields may appear in any order; the first token outside the list ends the scan and is
	/// left for Expect(Token.Items). A repeated field throws in AddHeaderField.
	/// </summary>
	private void InvoiceHeaderFields()
	{
		bool found;
		do
		{
			found = false;
			foreach (var token in INVOICE_HEADER_FIELDS)
			{
				var foundToken = Match(token);
				if (foundToken)
				{
					_InvoiceDoc.AddHeaderField(token, _Lexer.CurrentValue);
				}
				found |= foundToken;
			}
		} while (found);
	}
	/// <summary>
	/// The value after Items is the count, and exactly that many Item markers must follow, each
	/// with its fields in any order. With a count of 2, a third Item line makes
	/// Expect(Token.Payments) throw. A zero or negative count reads no items, which CreateRequest
	/// later reports.
	/// </summary>
	private void InvoiceItems()
	{
		Expect(Token.Items);
		if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int itemsCount))
		{
			throw new ParserException("Invalid number of items for token Items");
		}
		for (int i = 0; i < itemsCount; i++)
		{
			Expect(Token.Item);
			bool found;
			do
			{
				found = false;
				foreach (var token in INVOICE_ITEM_FIELDS)
				{
					var foundToken = Match(token);
					if (foundToken)
					{
						// i is the item's position, which InvoiceDoc uses to group the fields.
						_InvoiceDoc.AddItemField(i, token, _Lexer.CurrentValue);
					}
					found |= foundToken;
				}
			} while (found);
		}
	}
	/// <summary>
	/// Uses the same count-then-entries layout as InvoiceItems, for Payment blocks.
	/// </summary>
	private void InvoicePayments()
	{
		Expect(Token.Payments);
		if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int itemsCount))
		{
			throw new ParserException("Invalid number of items for token Payments");
		}
		for (int i = 0; i < itemsCount; i++)
		{
			Expect(Token.Payment);
			bool found;
			do
			{
				found = false;
				foreach (var token in INVOICE_PAYMENT_FIELDS)
				{
					var foundToken = Match(token);
					if (foundToken)
					{
						_InvoiceDoc.AddPaymentField(i, token, _Lexer.CurrentValue);
					}
					found |= foundToken;
				}
			} while (found);
		}
	}
	/// <summary>
	/// This section is optional: without a TextBefore line nothing is consumed. When present, its
	/// count fixes how many TextBeforeLine lines must follow, and each value is kept untrimmed so
	/// leading spaces survive.
	/// </summary>
	private void InvoiceTextBefore()
	{
		if (Match(Token.TextBefore))
		{
			if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int textBeforeLinesCount))
			{
				throw new ParserException("Invalid number of items for token TextBefore");
			}
			List<string> lines = new();
			for (int i = 0; i < textBeforeLinesCount; i++)
			{
				Expect(Token.TextBeforeLine);
				lines.Add(_Lexer.CurrentValue);
			}
            _InvoiceDoc.AddTextBefore(lines);
		}
	}

	/// <summary>
	/// Follows the same rules as InvoiceTextBefore, for TextAfter lines.
	/// </summary>
	private void InvoiceTextAfter()
	{
		if (Match(Token.TextAfter))
		{
			if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int textAfterLinesCount))
			{
				throw new ParserException("Invalid number of items for token TextAfter");
			}
			List<string> lines = new();
			for (int i = 0; i < textAfterLinesCount; i++)
			{
				Expect(Token.TextAfterLine);
				lines.Add(_Lexer.CurrentValue);
			}
			_InvoiceDoc.AddTextAfter(lines);
		}
	}
	/// <summary>
	/// Uses the same item layout as InvoiceItems, but with the import field list and no payment or
	/// text sections afterwards.
	/// </summary>
	private void ParseImportItems()
	{
		Expect(Token.Items);
		if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int itemsCount))
		{
			throw new ParserException("Invalid number of items for token Items");
		}
		for (int i = 0; i < itemsCount; i++)
		{
			Expect(Token.Item);
			bool found;
			do
			{
				found = false;
				foreach (var token in IMPORT_ITEM_FIELDS)
				{
					var foundToken = Match(token);
					if (foundToken)
					{
						_ImportItemsDoc.AddItemField(i, token, _Lexer.CurrentValue);
					}
					found |= foundToken;
				}
			} while (found);
		}

	}
	/// <summary>
	/// The Codes section is optional; if it is absent, the request's code list stays null. Codes
	/// are taken untrimmed.
	/// </summary>
	private void ParseDeleteItemsCodes()
	{
		if (!Match(Token.Codes))
		{
			return;
		}
		if (!int.TryParse(_Lexer.CurrentValue.Trim(), out int itemsCodeCount))
		{
			throw new ParserException("Invalid number of items for token Codes");
		}
		List<string> codes = new();
		for (int i = 0; i < itemsCodeCount; i++)
		{
			Expect(Token.Code);
			codes.Add(_Lexer.CurrentValue);
		}
		_DeleteItemsCodes = new List<string>(codes);
	}
	/// <summary>
	/// Consumes the next token only when it equals the wanted one, so a failed Match leaves the
	/// lexer untouched and the next alternative can be tried.
	/// </summary>
	private bool Match(Token token)
	{
		if (_Lexer.NextToken == token)
		{
			_Lexer.Next();
			return true;
		}
		return false;
	}
	/// <summary>
	/// The message names the token that was peeked but not consumed.
	/// </summary>
	private void Expect(Token token)
	{
		if (!Match(token))
		{
			throw new ParserException($"Expected token not found. Expected: {token} Found: {_Lexer.NextToken}");
		}
	}

	/// <summary>
	/// Returns true only for 'True' in any case or '1' after trimming; blank, null and anything
	/// else give false.
	/// </summary>
	public static bool ParseBool(string value)
	{
		if (string.IsNullOrWhiteSpace(value?.Trim()))
		{
			return false;
		}
		return (value.Trim().Equals("True", StringComparison.InvariantCultureIgnoreCase) || value.Trim().Equals("1"));
	}
	/// <summary>
	/// On failure enumValue is left as default(T), and the caller decides whether that is an error.
	/// </summary>
	public static bool ParseEnum<T>(string value, out T enumValue) where T : Enum
	{
		enumValue = default(T);
		if (Enum.TryParse(typeof(T), value, ignoreCase:true, out var result))
		{
			enumValue = (T)result;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Blank or null counts as success with a null result, so an absent date is allowed. Only text
	/// that is present but not in the fixed invariant format 'yyyy-MM-dd HH:mm:ss' fails.
	/// </summary>
	public static bool ParseDateTime(string value, out DateTime? dateTimeValue)
	{
		dateTimeValue = null;
		if (string.IsNullOrWhiteSpace(value?.Trim()))
		{
			return true;
		}
		if (DateTime.TryParseExact(value.Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var result))
		{
			dateTimeValue = result;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Applies the same blank-is-success rule as ParseDateTime to a date without a time part; the
	/// result is midnight, local time.
	/// </summary>
	public static bool ParseDate(string value, out DateTime? dateTimeValue)
	{
		dateTimeValue = null;
		if (string.IsNullOrWhiteSpace(value?.Trim()))
		{
			return true;
		}
		if (DateTime.TryParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var result))
		{
			dateTimeValue = result;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike the date parsers, this treats blank or null as a failure. Invariant culture makes '.'
	/// the decimal point and ',' a group separator, so '1,234.50' gives 1234.50.
	/// </summary>
	public static bool ParseDecimal(string value, out decimal decimalValue)
	{
		decimalValue = default;
		if (string.IsNullOrWhiteSpace(value?.Trim()))
		{
			return false;
		}
		if (decimal.TryParse(value.Trim(),NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
		{
			decimalValue = result;
			return true;
		}
		return false;
	}
}
