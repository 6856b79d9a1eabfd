/*
 * Holds a value both in plain form and as bytes encrypted with a key generated on every set. Value
 * decrypts on each read, while UnsafeValue returns the plain copy. Before serialization the key
 * and ciphertext are copied into sKey and sValue as Base64. Afterwards they are decoded back,
 * falling back to the constructor value when that fails.
 */
using UnityEngine;
using System;
using Fenmeto.Security;

// Safe values:
// Encrypted Value<T> (contains raw, as-is, bytes)

public abstract class SafeValue<T> : Record
{
	private T fastValue_;
	private T initialValue_;
	private byte[] key_aes_;
	private byte[] value_aes_;
	
	/// <summary>
	/// Public lower-case fields, so Record treats them as properties; the private fields above are
	/// not picked up.
	/// </summary>
	public string sKey;
	public string sValue;

	public SafeValue(T value)
	{
		initialValue_ = value;
		SetValue(value);
	}

	public T UnsafeValue
	{
		// Please ensure you don't touch this value
		get { return fastValue_; }
	}

	public T Value
	{
		get { return GetValue(); }
		set { SetValue(value); }
	}

	private T GetValue()
	{
		byte[] bytes = AES.Decrypt(value_aes_, key_aes_);

		return ToValue(bytes);
	}

	private void SetValue(T value)
	{
		key_aes_ = AES.CreateRandomKey();
		byte[] valueraw = ToBytes(value);

		value_aes_ = AES.Encrypt(valueraw, key_aes_);
		
		fastValue_ = value;
	}

	// Helper methods

	protected virtual T GetDefaultValue()
	{
		return default(T);
	}

	// Serialization/Deserialization methods

	protected virtual byte[] ToBytes(T source)
	{
		return null;
	}

	protected virtual T ToValue(byte[] bytes)
	{
		return default(T);
	}

	protected override void OnBeforeSerialize()
	{
		sKey = System.Convert.ToBase64String(key_aes_);
		sValue = System.Convert.ToBase64String(value_aes_);
	}

    protected override void OnAfterDeserialize()
	{
		try
		{
			key_aes_ = System.Convert.FromBase64String(sKey);
			value_aes_ = System.Convert.FromBase64String(sValue);
			fastValue_ = GetValue();
		}
		catch (System.Exception)
		{
			// This is error tamper case.
			
			SetValue(initialValue_);
		}
	}
}
