/*
 * Splits a fixed-column text stream into (token, value) pairs and exposes them with one line of
 * lookahead. The constructor reads the first pair into NextToken/NextValue, and each Next call
 * shifts it into CurrentToken/CurrentValue and reads the following one. Blank lines and lines
 * beginning with '-' are skipped, and the end of input is reported as Token.Eof.
 */
using System;
using System.IO;

namespace Esir.Core;

public class Lexer
{
	public const int KEY_LENGTH = 30;
	private StreamReader _StreamReader;
	public Lexer(Stream stream)
	{
		_StreamReader = new StreamReader(stream);
		(NextToken, NextValue) = ReadNextLine();
	}

	public void Next()
	{
		CurrentToken = NextToken;
		CurrentValue = NextValue;
		(NextToken, NextValue) = ReadNextLine();
	}

	/// <summary>
	/// An unknown key throws rather than being skipped, and a dash marks a comment only when it is
	/// in the first column.
	/// </summary>
	private (Token textValue, string tokenValue) ReadNextLine()
	{
		string key;
		Token keyToken;

		string line;
		do
		{
			line = _StreamReader.ReadLine();
			// EndOfStream is already true after the last line is read, so that line is still
			// parsed below unless it is blank or a dash comment.
			if (_StreamReader.EndOfStream)
			{
				break;
			}
		} while (string.IsNullOrEmpty(line?.Trim()) || line!.StartsWith("-"));
		if (_StreamReader.EndOfStream)
		{
			if (string.IsNullOrEmpty(line?.Trim()) || line.StartsWith("-"))
			{
				return (Token.Eof, null);
			}
		}
		var (keyChar, tokenValue) = GetLineKeyValue(line);
		key = keyChar;
		if (Enum.TryParse(typeof(Token), key?.Replace(".", ""), ignoreCase: true, out var result))
		{
			keyToken = (Token)result;
		}
		else
		{
			throw new Exception("Unsupported token found " + key);
		}
		return (keyToken, tokenValue);
	}
	/// <summary>
	/// The first 30 characters hold the key and the rest is the value, kept untrimmed. ReadNextLine
	/// then drops dots and ignores case, so a padded 'Item.Name' key reads as Token.ItemName. A
	/// line shorter than 30 characters is all key, with an empty value.
	/// </summary>
	public static (string key, string value) GetLineKeyValue(string line)
	{
		string key;
		string value;
		if (KEY_LENGTH <= line.Length)
		{
			key = line.Substring(0, Lexer.KEY_LENGTH).Trim();
			value = line.Substring(Lexer.KEY_LENGTH);
		}
		else
		{
			key = line.Trim();
			value = "";
		}
		return (key, value);
	}

	public Token? CurrentToken { get; private set; }
	public string CurrentValue { get; private set; }
	public Token NextToken { get; private set; }
	public string NextValue { get; private set; }
}
