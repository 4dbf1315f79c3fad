/*
 * STAND-IN: the WQL subset the library sends and a collection's query rule holds, run over the
 * in-memory repository: SELECT * | props | alias.* FROM Class [AS alias]
 * [INNER JOIN Class AS alias ON a.p = b.p] [WHERE ...] with = != <> < > <= >= LIKE, AND, OR, NOT
 * and parentheses. It also reads the key list of an object path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
	/// <summary>
	/// Tokenizes the text once into names, symbols, string and decimal literals, and a cursor then
	/// walks the tokens for both object-path keys and SELECT. Select builds the ON and WHERE
	/// conditions as nested closures by recursive descent, with OR binding loosest, then AND, then
	/// NOT and parentheses, before any row is read. It then tests them on each instance, or on each
	/// pair of instances when there is a join, and returns the object under the selected alias or a
	/// projection of the listed properties. A comparison whose operands can't be ordered, such as a
	/// null against a value, is false for every operator.
	/// </summary>
	internal class Wql
	{
		private class Token
		{
			public bool IsLiteral;
			public string Text;
			public object Value;
		}

		private List<Token> m_oTokens = new List<Token>();
		private int m_iPos = 0;

		public Wql(string sText)
		{
			int i = 0;
			while (i < sText.Length)
			{
				char c = sText[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				Token oToken = new Token();
				if (c == '"' || c == '\'')
				{
					StringBuilder sb = new StringBuilder();
					for (i++; i < sText.Length && sText[i] != c; i++)
					{
						if (sText[i] == '\\' && i + 1 < sText.Length)
							i++;
						sb.Append(sText[i]);
					}
					if (i++ >= sText.Length)
						throw new ManagementException("Invalid query: unterminated string");
					oToken.IsLiteral = true;
					oToken.Value = sb.ToString();
				}
				else if (char.IsDigit(c) || (c == '-' && i + 1 < sText.Length && char.IsDigit(sText[i + 1])))
				{
					int iStart = i++;
					while (i < sText.Length && (char.IsDigit(sText[i]) || sText[i] == '.'))
						i++;
					oToken.IsLiteral = true;
					oToken.Value = decimal.Parse(sText.Substring(iStart, i - iStart), CultureInfo.InvariantCulture);
				}
				else if (char.IsLetter(c) || c == '_')
				{
					int iStart = i;
					while (i < sText.Length && (char.IsLetterOrDigit(sText[i]) || sText[i] == '_'))
						i++;
					oToken.Text = sText.Substring(iStart, i - iStart);
				}
				else
				{
					string sTwo = i + 1 < sText.Length ? sText.Substring(i, 2) : "";
					oToken.Text = sTwo == "<=" || sTwo == ">=" || sTwo == "<>" || sTwo == "!=" ? sTwo : c.ToString();
					i += oToken.Text.Length;
				}
				m_oTokens.Add(oToken);
			}
		}

		private Token Peek
		{
			get { return m_iPos < m_oTokens.Count ? m_oTokens[m_iPos] : null; }
		}

		/// <summary>Takes the next token if it is the given word or symbol (any case).</summary>
		public bool Accept(string sText)
		{
			if (Peek == null || Peek.IsLiteral || !string.Equals(Peek.Text, sText, StringComparison.OrdinalIgnoreCase))
				return false;
			m_iPos++;
			return true;
		}

		/// <summary>Takes the given word or symbol, or the end of the text for null.</summary>
		public void Expect(string sText)
		{
			if (sText == null ? Peek != null : !Accept(sText))
				throw new ManagementException("Invalid query: " + (sText ?? "end") + " expected");
		}

		/// <summary>Takes a name.</summary>
		public string Next()
		{
			if (Peek == null || Peek.IsLiteral || !(char.IsLetter(Peek.Text[0]) || Peek.Text[0] == '_'))
				throw new ManagementException("Invalid query: a name expected");
			return m_oTokens[m_iPos++].Text;
		}

		/// <summary>Takes a string, number or TRUE/FALSE/NULL literal.</summary>
		public object Literal()
		{
			if (Accept("TRUE")) return true;
			if (Accept("FALSE")) return false;
			if (Accept("NULL")) return null;
			if (Peek == null || !Peek.IsLiteral)
				throw new ManagementException("Invalid query: a value expected");
			return m_oTokens[m_iPos++].Value;
		}

		/// <summary>
		/// Runs the SELECT over the instances the session sees and returns the selected objects.
		/// </summary>
		public List<ManagementBaseObject> Select(Repository oRepository, string sNamespace, string sSession)
		{
			Expect("SELECT");
			List<string> alProps = new List<string>();
			string sAliasSelected = null;
			if (!Accept("*"))
			{
				do
				{
					string sName = Next();
					if (Accept("."))
					{
						if (Accept("*")) { sAliasSelected = sName; continue; }
						sName = Next();
					}
					alProps.Add(sName);
				}
				while (Accept(","));
			}
			Expect("FROM");
			List<string> alAliases = new List<string>();
			List<List<ManagementBaseObject>> alSources = new List<List<ManagementBaseObject>>();
			ReadSource(oRepository, sNamespace, sSession, alAliases, alSources);
			Func<Dictionary<string, ManagementBaseObject>, bool> fJoin = null;
			if (Accept("INNER"))
			{
				Expect("JOIN");
				ReadSource(oRepository, sNamespace, sSession, alAliases, alSources);
				Expect("ON");
				fJoin = Comparison();
			}
			Func<Dictionary<string, ManagementBaseObject>, bool> fWhere = Accept("WHERE") ? Or() : null;
			Expect(null);

			List<ManagementBaseObject> oResults = new List<ManagementBaseObject>();
			foreach (Dictionary<string, ManagementBaseObject> oRow in Rows(alAliases, alSources))
			{
				if ((fJoin != null && !fJoin(oRow)) || (fWhere != null && !fWhere(oRow)))
					continue;
				ManagementBaseObject oResult = oRow[sAliasSelected ?? alAliases[0]];
				if (alProps.Count > 0)
				{
					ManagementBaseObject oProjected = new ManagementBaseObject();
					oProjected.m_oClass = oResult.m_oClass;
					foreach (string sProp in alProps)
						oProjected.m_oValues[sProp] = Repository.Copy(oResult.GetPropertyValue(sProp));
					oResult = oProjected;
				}
				oResults.Add(oResult);
			}
			return oResults;
		}

		private void ReadSource(Repository oRepository, string sNamespace, string sSession, List<string> alAliases, List<List<ManagementBaseObject>> alSources)
		{
			string sClass = Next();
			string sAlias = sClass;
			if (Accept("AS"))
				sAlias = Next();
			else if (Peek != null && !Peek.IsLiteral && Peek.Text != "," && !IsKeyword(Peek.Text))
				sAlias = Next();
			alAliases.Add(sAlias);
			alSources.Add(Provider.Instances(oRepository, sNamespace, sClass, sSession));
		}

		private static bool IsKeyword(string sText)
		{
			return Array.IndexOf(new string[] { "WHERE", "INNER", "JOIN", "ON" }, sText.ToUpperInvariant()) >= 0;
		}

		private static IEnumerable<Dictionary<string, ManagementBaseObject>> Rows(List<string> alAliases, List<List<ManagementBaseObject>> alSources)
		{
			foreach (ManagementBaseObject oFirst in alSources[0])
			{
				if (alSources.Count == 1)
				{
					yield return NewRow(alAliases[0], oFirst);
					continue;
				}
				foreach (ManagementBaseObject oSecond in alSources[1])
				{
					Dictionary<string, ManagementBaseObject> oRow = NewRow(alAliases[0], oFirst);
					oRow[alAliases[1]] = oSecond;
					yield return oRow;
				}
			}
		}

		private static Dictionary<string, ManagementBaseObject> NewRow(string sAlias, ManagementBaseObject oObject)
		{
			Dictionary<string, ManagementBaseObject> oRow = new Dictionary<string, ManagementBaseObject>(StringComparer.OrdinalIgnoreCase);
			oRow[sAlias] = oObject;
			return oRow;
		}

		private Func<Dictionary<string, ManagementBaseObject>, bool> Or()
		{
			Func<Dictionary<string, ManagementBaseObject>, bool> fLeft = And();
			while (Accept("OR"))
			{
				Func<Dictionary<string, ManagementBaseObject>, bool> fA = fLeft, fB = And();
				fLeft = r => fA(r) || fB(r);
			}
			return fLeft;
		}

		private Func<Dictionary<string, ManagementBaseObject>, bool> And()
		{
			Func<Dictionary<string, ManagementBaseObject>, bool> fLeft = Not();
			while (Accept("AND"))
			{
				Func<Dictionary<string, ManagementBaseObject>, bool> fA = fLeft, fB = Not();
				fLeft = r => fA(r) && fB(r);
			}
			return fLeft;
		}

		private Func<Dictionary<string, ManagementBaseObject>, bool> Not()
		{
			if (Accept("NOT"))
			{
				Func<Dictionary<string, ManagementBaseObject>, bool> fInner = Not();
				return r => !fInner(r);
			}
			if (Accept("("))
			{
				Func<Dictionary<string, ManagementBaseObject>, bool> fInner = Or();
				Expect(")");
				return fInner;
			}
			return Comparison();
		}

		private Func<Dictionary<string, ManagementBaseObject>, bool> Comparison()
		{
			Func<Dictionary<string, ManagementBaseObject>, object> fLeft = Operand();
			string sOp = null;
			foreach (string sCandidate in new string[] { "=", "!=", "<>", "<=", ">=", "<", ">", "LIKE" })
				if (Accept(sCandidate)) { sOp = sCandidate.ToUpperInvariant(); break; }
			// IS, IS NOT and ISA, which real WQL accepts, are not in this list, so a query that
			// uses them fails here with "an operator expected".
			if (sOp == null)
				throw new ManagementException("Invalid query: an operator expected");
			Func<Dictionary<string, ManagementBaseObject>, object> fRight = Operand();
			if (sOp == "LIKE")
				return r => Like(fLeft(r), fRight(r) as string);
			return r => Holds(sOp, Compare(fLeft(r), fRight(r)));
		}

		private Func<Dictionary<string, ManagementBaseObject>, object> Operand()
		{
			if (Peek != null && (Peek.IsLiteral || IsConstant(Peek.Text)))
			{
				object oValue = Literal();
				return r => oValue;
			}
			string sName = Next();
			if (Accept("."))
			{
				string sProp = Next();
				return r => r[sName].GetPropertyValue(sProp);
			}
			return r =>
			{
				foreach (ManagementBaseObject oObject in r.Values)
					if (oObject.m_oClass.Props.ContainsKey(sName))
						return oObject.GetPropertyValue(sName);
				throw new ManagementException("Invalid query: unknown property " + sName);
			};
		}

		private static bool IsConstant(string sText)
		{
			return Array.IndexOf(new string[] { "TRUE", "FALSE", "NULL" }, sText.ToUpperInvariant()) >= 0;
		}

		private static bool Holds(string sOp, int? iOrder)
		{
			if (iOrder == null)
				return false;
			switch (sOp)
			{
				case "=": return iOrder == 0;
				case "<": return iOrder < 0;
				case ">": return iOrder > 0;
				case "<=": return iOrder <= 0;
				case ">=": return iOrder >= 0;
			}
			return iOrder != 0;
		}

		/// <summary>
		/// Orders two values: strings without case, numbers by value, a boolean against "TRUE"/"FALSE".
		/// Null when they can't be compared.
		/// </summary>
		private static int? Compare(object oLeft, object oRight)
		{
			if (oLeft == null || oRight == null)
				return oLeft == oRight ? 0 : (int?)null;
			if (oLeft is bool || oRight is bool)
			{
				bool? bLeft = AsBool(oLeft), bRight = AsBool(oRight);
				if (bLeft == null || bRight == null)
					return null;
				return bLeft.Value.CompareTo(bRight.Value);
			}
			if (!(oLeft is string) || !(oRight is string))
			{
				decimal dLeft, dRight;
				if (!decimal.TryParse(Convert.ToString(oLeft, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out dLeft)
					|| !decimal.TryParse(Convert.ToString(oRight, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out dRight))
					return null;
				return dLeft.CompareTo(dRight);
			}
			return Math.Sign(string.Compare((string)oLeft, (string)oRight, StringComparison.OrdinalIgnoreCase));
		}

		private static bool? AsBool(object oValue)
		{
			if (oValue is bool)
				return (bool)oValue;
			if (oValue is string)
			{
				bool bValue;
				return bool.TryParse((string)oValue, out bValue) ? bValue : (bool?)null;
			}
			return Convert.ToDecimal(oValue) != 0;
		}

		private static bool Like(object oValue, string sPattern)
		{
			if (oValue == null || sPattern == null)
				return false;
			StringBuilder sb = new StringBuilder("^");
			for (int i = 0; i < sPattern.Length; i++)
			{
				char c = sPattern[i];
				if (c == '%') sb.Append(".*");
				else if (c == '_') sb.Append('.');
				else if (c == '[')
				{
					int iEnd = sPattern.IndexOf(']', i);
					if (iEnd < 0) { sb.Append("\\["); continue; }
					string sSet = sPattern.Substring(i + 1, iEnd - i - 1);
					sb.Append('[').Append(sSet.StartsWith("^") ? "^" + Regex.Escape(sSet.Substring(1)) : Regex.Escape(sSet)).Append(']');
					i = iEnd;
				}
				else sb.Append(Regex.Escape(c.ToString()));
			}
			return Regex.IsMatch(Convert.ToString(oValue, CultureInfo.InvariantCulture), sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}
}
