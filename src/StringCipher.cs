// The promo codes and their offer data in the Promos table are game secrets, hidden with a cipher
// keyed by PromoManager's pass phrase. No working cipher for them is written here: StringCipher
// exists so PromoManager compiles, and it refuses to encipher or decipher. PromoManager does not
// catch the exception, so CheckPromoCode stops at its first line.
using System;

public static class StringCipher
{
	public static string Encrypt(string plainText, string passPhrase)
	{
		throw new NotSupportedException("StringCipher: the promo-code cipher is not written in this build; promo codes cannot be enciphered.");
	}

	public static string Decrypt(string cipherText, string passPhrase)
	{
		throw new NotSupportedException("StringCipher: the promo-code cipher is not written in this build; promo data cannot be deciphered.");
	}
}
