using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ElreNix.Model.ClientModel
{
	/// <summary>
	/// The value is required when the other property's value is one of the given values or, when
	/// IsInverted is set, when it is none of them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class RequiredIfMultiplyAttribute : ValidationAttribute
	{
		private readonly string otherProperty;
		private readonly string[] values;

		public RequiredIfMultiplyAttribute(string otherProperty, string[] values)
			: base("The {0} field is required.")
		{
			this.otherProperty = otherProperty;
			this.values = values;
		}

		public bool IsInverted { get; set; }

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			var otherValue = validationContext.ObjectType.GetProperty(otherProperty)?.GetValue(validationContext.ObjectInstance);
			var required = values.Contains(otherValue?.ToString()) != IsInverted;

			if (required && !new RequiredAttribute().IsValid(value))
			{
				return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] {validationContext.MemberName});
			}

			return ValidationResult.Success;
		}
	}
}
