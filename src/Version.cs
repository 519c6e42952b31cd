/*
 * Builds a version string from fixed first three parts and the executing assembly's fourth version
 * component.
 */
using System;
using System.Reflection;

namespace MELVANIA
{
	public class Version
	{
		public static string GetVersion()
		{
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string revision = version.Split(new char[]
			{
				'.'
			})[3];
			return string.Format("{0}.{1}.{2}.{3}", 3, 0, 70, revision);
		}
	}
}
