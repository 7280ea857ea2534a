namespace RimageCSharp
{
	/// <summary>
	/// A class that holds constants that are used by the Rimage sample code. They constants in this
	/// class express client configuration information.
	/// </summary>
	public class UserData
	{
		// Change the user host name to your host name.
		/// <summary>
		/// User configured host name.
		/// </summary>
		public const string USER_HOST = "localhost";

		// Change this number to your port number.
		/// <summary>
		/// User configured port number.
		/// </summary>
		public const string USER_PORT = "2506";

		// This points to the stand-in server's XML folder, relative to the repository root, from which the program starts.
		// If you have moved the XML folder, then you should change the path to the correct path.
		/// <summary>
		/// Working folder for C#.
		/// </summary>
		public const string WORKING_FOLDER = "stubs/XML/";

		/// <summary>
		/// ORDER ID.
		/// </summary>
		public const string ORDER_ID = "sampleOrder0";

		/// <summary>
		/// CLIENT ID.
		/// </summary>
		public const string CLIENT_ID = "SampleClient";

		/// <summary>
		/// ORIGINATOR.
		/// </summary>
		public const string ORIGINATOR = "RimageSample";

		/// <summary>
		/// Number of jobs.
		/// </summary>
		public const int NUMBER_OF_JOBS = 3;

		/// <summary>
		/// COPIES.
		/// </summary>
		public const string PO_COPIES = "2";

		/// <summary>
		/// Target target cluster type.
		/// </summary>
		public const string IO_TARGETCLUSTER = "DefaultImageCluster";

		/// <summary>
		/// Priority.  Another attribute of Cluster.
		/// </summary>
		public const string IO_PRIORITY = "Normal";

		/// <summary>
		/// Image target server type.
		/// </summary>
		public const string IO_TARGETSERVER = "ANY";

		/// <summary>
		/// PCMACFormat iso.
		/// </summary>
		public const string PCMACFORMAT_ISO = "2";

		/// <summary>
		/// EditListPath attribute for the EditList element.
		/// </summary>
		public const string EDIT_LIST_PATH = "C:\\Program Files\\RimageSDK\\ApiSdk\\Samples\\Rimage\\Sample\\SampleEditList.edl";

		/// <summary>
		/// Name of the output image file to be created.
		/// </summary>
		public const string OUTPUT_IMAGE_FILE = "C:\\CSSample";

		/// <summary>
		/// Image's output type.
		/// </summary>
		public const string OUTPUT_TYPE = "Normal";

		/// <summary>
		/// Image's output size.
		/// </summary>
		public const string OUTPUT_SIZE = "74";

		/// <summary>
		/// Production target cluster type.
		/// </summary>
		public const string PO_TARGETCLUSTER = "DefaultProductionCluster";

		/// <summary>
		/// Level of production order.
		/// </summary>
		public const string PO_ACTION = "Record";

		/// <summary>
		/// The size (diameter) of media.
		/// </summary>
		public const string PO_MEDIA_SIZE = "120mm";
  
		/// <summary>
		/// Level of action.
		/// </summary>
		public const string PO_TARGETLINE = "ANY";
		/// <summary>
		///	Level of production order.
		/// </summary>
		public const string PO_INOUTINPUTBIN = "ANY";
		/// <summary>
		/// Output mail slot to print from.
		/// </summary>
		public const string PO_OUTPUTMAILSLOT = "0";
		/// <summary>
		/// Library target server type.
		/// </summary>
		public const string PO_TARGETSERVER = "ANY";
		/// <summary>
		/// Priority.  Another attribute of Cluster.
		/// </summary>
		public const string PO_PRIORITY = "Normal";
		/// <summary>
		/// The media being burned to.
		/// </summary>
		public const string MEDIA_TYPE = "CDR";

		/// <summary>
		/// WriteTrack attribute.
		/// </summary>
		public const string WT_FILE_NAME = "C:\\CSSample";

		/// <summary>
		/// Delete created image files when production is done
		/// </summary>
		public const string WT_DELETE_AFTER_RECORDING = "true";

		/// <summary>
		/// Image's data type.
		/// </summary>
		public const string DATA_TYPE = "Mode1";

		/// <summary>
		/// Volume ID.  Also know as NameRef in the OrderDescription.
		/// </summary>
		public const string VOLUME_ID = "Rimage Sample Disc";

		/// <summary>
		/// Image's fixate type.
		/// </summary>
		public const string FIXATE_TYPE = "SAO";

		/// <summary>
		///	Image's fixate final.
		/// </summary>
		public const string FIXATE_FINAL = "true";

		/// <summary>
		/// Label filename.
		/// </summary>
		public const string LABEL_FILE_NAME = "C:\\Program Files\\RimageSDK\\ApiSdk\\Samples\\Rimage\\Sample\\SampleLabel.btw";

		/// <summary>
		/// Merge_Filename attribute for the BTW element.
		/// </summary>
		public const string BTW_MERGE_FILE_NAME = "C:\\Program Files\\RimageSDK\\ApiSdk\\Samples\\Rimage\\Sample\\SampleMergeFile.txt";
        /// <summary>
		/// Production order BTW data on completion.
		/// </summary>
		public const string BTW_DELETE_MERGE_FILE_ON_COMPLETION = "false";
	}
}
