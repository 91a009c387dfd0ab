using System;

namespace P4JobExport
{
	class P4User
	{
		// field indices
		private const string c_strKey		= "User";
		private const string c_strValue		= "FullName";


		// member attributes
		protected System.Collections.Hashtable m_hashData;


		// constructor
		public P4User (System.Array p_array)
		{
			m_hashData = new System.Collections.Hashtable();
			this.buildNames(p_array);
		}


		// public functions
		public string getName (string p_str)
		{
			string strReturn = (string)this.m_hashData[p_str];
			// Falls back to the login when the user is unknown or the full name is empty.
			return (strReturn != null && strReturn.Length > 0) ? strReturn : p_str;
		}

		public void buildNames (System.Array p_array)
		{
			if (p_array == null)
			{
				return;
			}
			try
			{
				// now set up user list
				string strKey = "";
				for (int i = 0; i < p_array.Length; i++)
				{
					string[] strField = P4JobExport.splitString((string)p_array.GetValue(i));
					if (strField[0] == c_strKey)
					{
						// store the value under the old key, if it exists
						if (strKey.Length > 0)
						{
							// A User with no FullName before the next User maps the login to
							// itself.
							this.m_hashData.Add(strKey, strKey);
						}

						// get the user name
						strKey = strField[1];
					}
					else if (strField[0] == c_strValue)
					{
						// catch the case where the previous user didn't have a fullname field
						if (strKey.Length == 0)
						{
							// A FullName with no preceding User is stored under the full name
							// itself.
							strKey = strField[1];
						}

						// store fullname under key, and zero out key for next round
						this.m_hashData.Add(strKey, strField[1]);
						strKey = "";
					}
				}
			}
			catch (Exception)
			{
				// just keep going, user view isn't vital
			}
		}
	}
}
