/*
 * Keeps the DataAnnotations errors of each property by name and hands them to bound views through
 * INotifyDataErrorInfo. A derived class calls ValidateProperty with a property's name and its new
 * value. The call replaces or clears that property's errors and then raises ErrorsChanged for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ElreNix.Model.ClientModel
{
	/// <summary>
	/// A bindable model that keeps the DataAnnotations errors of each validated property.
	/// </summary>
	public class ValidataleBindableBase : BindableBase, INotifyDataErrorInfo
	{
		private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public bool HasErrors => errors.Count > 0;

		public IEnumerable GetErrors(string propertyName)
		{
			// A null name asks for errors on the whole object, which are never kept, so the caller
			// always gets an empty sequence.
			return propertyName != null && errors.TryGetValue(propertyName, out var list) ? list : Enumerable.Empty<string>();
		}

		protected void ValidateProperty(string propertyName, object value)
		{
			var results = new List<ValidationResult>();
			Validator.TryValidateProperty(value, new ValidationContext(this) {MemberName = propertyName}, results);

			if (results.Count > 0)
			{
				errors[propertyName] = results.Select(r => r.ErrorMessage).ToList();
			}
			else
			{
				errors.Remove(propertyName);
			}

			// This is raised on every call, even when the property's errors did not change.
			ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		}
	}
}
