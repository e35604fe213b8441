/*
 * Builds strings from the 62 letters and digits of kCharacters with one shared Random, locked
 * because Random is not thread-safe; a length of 0 gives an empty string.
 */
using System;

public static class Utilities
{
	private const string kCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	private static readonly Random _random = new Random();

	/// <summary>
	/// Letters and digits picked at random.
	/// </summary>
	public static string RandomString(int length)
	{
		char[] chars = new char[length];
		lock (_random)
		{
			for (int i = 0; i < length; i++)
			{
				chars[i] = kCharacters[_random.Next(kCharacters.Length)];
			}
		}
		return new string(chars);
	}
}
