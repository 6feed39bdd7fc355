/*
 * Proxy form model whose field rules depend on the selected proxy type. Each setter stores its
 * value through SetProperty, then runs ForceValidation. That re-checks all four dependent fields,
 * so error state follows any change, especially a change of ProxyTypeId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using ElreNix.Model.ClientModel;
using ElreNix.Model.Messaging.Remote;

namespace ElreNix.Model.Proxy
{
	/// <summary>
	/// Validatable model of the proxy settings, bound to the proxy view.
	/// </summary>
	public class ProxySettingsBindableModel : ValidataleBindableBase
	{
		private string _proxyTypeId;
		private string _proxyAddress;
		private int? _port;
		private string _userName;
		private string _password;

		/// <summary>
		/// ProxyTypeId itself is not re-checked here; only the four fields whose attributes depend
		/// on it are.
		/// </summary>
		private void ForceValidation()
		{
			ValidateProperty(nameof(ProxyAddress), ProxyAddress);
			ValidateProperty(nameof(Port), Port);
			ValidateProperty(nameof(UserName), UserName);
			ValidateProperty(nameof(Password), Password);
		}

		[Required]
		public string ProxyTypeId
		{
			get => _proxyTypeId;
			set
			{
				SetProperty( ref _proxyTypeId, value); 
                ForceValidation();
                // Fires on every set, even when the value is unchanged, because the result of
                // SetProperty is ignored. The argument is always null.
                ProxyTypeChanged?.Invoke(null);
            }
		}

		/// <summary>
		/// The attribute gets ProxyTypeId and the values "1" and "2", the Auto Detect and No Proxy
		/// ids in Constants.ProxyTypes.
		/// </summary>
		[RequiredIfMultiply(nameof(ProxyTypeId), new []{"1","2"}, IsInverted = true)]
		public string ProxyAddress
		{
			get => _proxyAddress;
			set
			{
				SetProperty( ref _proxyAddress, value);
				ForceValidation();
			}
		}

		[RequiredIfMultiply(nameof(ProxyTypeId), new []{"1","2"}, IsInverted = true)]
		public int? Port
		{
			get => _port;
			set
			{
				SetProperty( ref _port, value); 
				ForceValidation();
			}
		}

		[RequiredIfMultiply(nameof(ProxyTypeId), new []{"1","2"}, IsInverted = true)]
		public string UserName
		{
			get => _userName;
			set
			{
				SetProperty( ref _userName, value); 
				ForceValidation();
			}
		}

		[RequiredIfMultiply(nameof(ProxyTypeId), new []{"1","2"}, IsInverted = true)]
		public string Password
		{
			get => _password;
			set
			{
				SetProperty( ref _password, value); 
				ForceValidation();
			}
		}

		/// <summary>
		/// Starts with an empty handler, so the event never begins with no handlers.
		/// </summary>
		public event Action<string> ProxyTypeChanged = e => { };
	}
}
