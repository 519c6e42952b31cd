using System;
using System.Reflection;

namespace MELVANIA
{
	public class Version
	{
		public static string GetVersion()
		{
			// Only the fourth part of the assembly version is kept; the first three are fixed
			// here.
			string text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string text2 = text.Split(new char[]
			{
				'.'
			})[3];
			object[] array = new object[4];
			int num = 3;
			array[0] = num.ToString();
			int num2 = 0;
			array[1] = num2.ToString();
			int num3 = 70;
			array[2] = num3.ToString();
			array[3] = text2;
			return string.Format("{0}.{1}.{2}.{3}", array);
		}
	}
}
