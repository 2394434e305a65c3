using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The outcome of validating a shape: whether it is valid and, if not, why.
	/// </summary>
	[Serializable]
	public class ShapeValidationResult
	{
		private bool isValid;
		private string validationErrors;

		public ShapeValidationResult()
			: this(true, string.Empty)
		{
		}

		public ShapeValidationResult(bool isValid, string validationErrors)
		{
			this.isValid = isValid;
			this.validationErrors = validationErrors;
		}

		public bool IsValid
		{
			get { return isValid; }
		}

		public string ValidationErrors
		{
			get { return validationErrors; }
		}
	}
}
