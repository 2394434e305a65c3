using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Text;

namespace DalreNia.CalteTo.Core
{
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class MitabExceptionDescription
	{
	    private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(MitabExceptionDescription.resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("DalreNia.CalteTo.Properties.MitabExceptionDescription", typeof(MitabExceptionDescription).Assembly);
					MitabExceptionDescription.resourceMan = resourceManager;
				}
				return MitabExceptionDescription.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return MitabExceptionDescription.resourceCulture;
			}
			set
			{
				MitabExceptionDescription.resourceCulture = value;
			}
		}

		internal static string ByteOrderError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ByteOrderError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLCallocException
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLCallocException", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CplConvFile
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CplConvFile", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLCSV
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLCSV", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLDeaccess
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLDeaccess", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CplDebug
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CplDebug", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLDumpSharedListStr
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLDumpSharedListStr", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CplError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CplError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLErrorFileName
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLErrorFileName", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLErrorLine
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLErrorLine", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CplLogErrors
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CplLogErrors", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CPLLogFile
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CPLLogFile", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CplTimeStamp
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CplTimeStamp", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string CSLLoad
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("CSLLoad", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string DirectoryNotFound
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("DirectoryNotFound", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string DisastrousError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("DisastrousError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string EnumerationOutOfRange
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("EnumerationOutOfRange", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string EnumerationOutOfRange1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("EnumerationOutOfRange1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string EvaluationExpired
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("EvaluationExpired", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string EvaluationExpired1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("EvaluationExpired1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FailedUnlink
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FailedUnlink", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotEditable
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotEditable", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotEditable1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotEditable1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotInTransaction
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotInTransaction", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotInTransaction1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotInTransaction1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotOpen
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotOpen", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FeatureSourceIsNotOpen1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FeatureSourceIsNotOpen1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileAlreadyExists
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileAlreadyExists", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileAlreadyExists1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileAlreadyExists1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileIsNotExist
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileIsNotExist", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileIsNotExist1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileIsNotExist1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileNotFound
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileNotFound", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string FileSystemObjNoExist
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("FileSystemObjNoExist", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string OpenedFileCount
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("OpenedFileCount", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string OutOfMemoryError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("OutOfMemoryError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string OutOfRange
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("OutOfRange", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string ParameterIsNull
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ParameterIsNull", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string ParameterIsNull1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ParameterIsNull1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string ReadFileFailed
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ReadFileFailed", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string ReallocFail
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ReallocFail", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string SillySize
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("SillySize", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string StrFormat
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("StrFormat", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string String
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("String", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string SystemError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("SystemError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string SystemName
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("SystemName", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string TabFileHandleIsNull
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("TabFileHandleIsNull", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string TabFileNameIsInvalid
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("TabFileNameIsInvalid", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string TabFileNameIsInvalid1
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("TabFileNameIsInvalid1", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string TabRelativeFileNotFound
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("TabRelativeFileNotFound", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string ThreadSlotError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("ThreadSlotError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string UnableFindFile
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("UnableFindFile", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string UnlinkFailed
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("UnlinkFailed", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string VarSizeError
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("VarSizeError", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string VSIDebug3VSIOpen
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("VSIDebug3VSIOpen", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string VSIFRead
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("VSIFRead", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string VSIFTell
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("VSIFTell", MitabExceptionDescription.resourceCulture);
			}
		}

		internal static string VSIRewind
		{
			get
			{
				return MitabExceptionDescription.ResourceManager.GetString("VSIRewind", MitabExceptionDescription.resourceCulture);
			}
		}
        
        internal MitabExceptionDescription()
		{
		}
	}
}
