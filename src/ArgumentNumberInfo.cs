/*
 * Builds the text of a RAPID parameter declaration from a tree of argument entries. Each entry
 * holds a name, data type, transfer mode, array rank and alternative number, and is also a list of
 * further entries, its alternatives. Emit joins the mode prefix from TransferModeToString, the
 * type, the name and the array suffix from ComposeArrayArg, then, for an optional entry, appends
 * each alternative's own Emit. Clone copies a whole tree, child entries included.
 */
using System;
using System.Collections;
using System.Text;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class ArgumentNumberInfo : ArgumentNumberInfoCollection
    {
        private static string _SPACE = " ";
        private static string _SLASH = "\\";
        private static string _BAR = "| ";

        public string
            Name;

        public string 
            DataType;

        public int
            ArgNo;

        public int
            AltNo;

        public bool
            Required;

        public SymbolTransferMode 
            Mode;

        public int 
            Dimensions;

        /// <summary>
        /// A required entry ignores its child entries. An optional entry with AltNo at most 1 opens
        /// with a backslash and lists its alternatives after " | ". Example: optional, AltNo 1,
        /// Mode IN, type num, name x, Dimensions 2, with one child num y that has AltNo 2 and an
        /// unlisted mode, gives \VAR num x{*,*} | num y. If GenerateException returns instead of
        /// throwing, the empty string is returned.
        /// </summary>
        public string Emit()
        {
            string result = string.Empty;

            try
            {
                StringBuilder sb = new StringBuilder();

                if (Required)
                {
                    sb.Append(TransferModeToString());
                    sb.Append(DataType);
                    sb.Append(_SPACE);
                    sb.Append(Name);
                    sb.Append(ComposeArrayArg());
                }
                else
                {
                    if (AltNo <= 1)
                    {
                        sb.Append(_SLASH);
                    }
                    sb.Append(TransferModeToString());
                    sb.Append(DataType);
                    sb.Append(_SPACE);
                    sb.Append(Name);
                    sb.Append(ComposeArrayArg());
                    for (int n = 0; n < this.Count; n++)
                    {
                        sb.Append(_SPACE);
                        sb.Append(_BAR);
                        sb.Append(this[n].Emit());
                    }
                }
                result = sb.ToString();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Emit", e);
            }
            return result;
        }

        /// <summary>
        /// Writes one asterisk per dimension, comma separated, inside braces, so Dimensions 3 gives
        /// {*,*,*}, while zero or a negative count gives an empty string.
        /// </summary>
        private string ComposeArrayArg()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                for(int i = 0; i < Dimensions; i++)
                {
                    if(i == 0)
                    {
                        sb.Append('{');
                    }
                    sb.Append('*');
                    if(i < Dimensions - 1)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        sb.Append('}');
                    }
                }

            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Emit", e);
            }
            return sb.ToString();
        }

		private string TransferModeToString()
		{
			string result = string.Empty;

			try
			{
				switch(Mode)
				{
				case SymbolTransferMode.IN:
					result = "VAR ";
					break;
				// The label is the bitwise OR of OUT and INOUT, so only a Mode equal to that
				// combined value yields INOUT; every mode not listed falls to the default and adds
				// no prefix.
				case SymbolTransferMode.OUT | SymbolTransferMode.INOUT:				
					result = "INOUT ";
					break;
				case SymbolTransferMode.PERSIN:
					result = "PERS ";
					break;
				default:
					result = string.Empty;
					break;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Emit", e);
			}
			return result;
		}

        /// <summary>
        /// Each child is cloned in turn, so the copy shares no entries with this tree.
        /// </summary>
        public ArgumentNumberInfo Clone()
        {
            ArgumentNumberInfo ai = new ArgumentNumberInfo();
            ai.Name = Name;
            ai.DataType = DataType;
            ai.AltNo = AltNo;
            ai.ArgNo = ArgNo;
            ai.Mode = Mode;
            ai.Required = Required;
            ai.Dimensions = Dimensions;
            for (int n = 0; n < this.Count; n++)
            {
                ai.Add(this[n].Clone());
            }
            return ai;
        }
    }
	
    internal class ArgumentNumberInfoCollection : ArrayList
    {
        /// <summary>
        /// Casts each stored item back, so an object of another type put in through the inherited
        /// ArrayList members makes this getter throw InvalidCastException.
        /// </summary>
        public ArgumentNumberInfo this[int index] 
        {
            get { return ((ArgumentNumberInfo)(base[index])); }
        }

        public int Add(ArgumentNumberInfo obj)
        {
            return base.Add(obj);
        }
    }
}
