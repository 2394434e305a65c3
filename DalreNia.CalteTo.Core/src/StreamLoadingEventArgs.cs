using System;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Arguments for the StreamLoading Events
    /// </summary>
    [Serializable]
    public class StreamLoadingEventArgs : EventArgs
    {
        [Obfuscation(Exclude=true)]
        private string alternateStreamName;
        
        /// <summary>
        /// Streams are not serializable; after deserialization this is null while the other fields
        /// survive.
        /// </summary>
        [NonSerialized]
        private Stream alternateStream;

        [Obfuscation(Exclude=true)]
        private FileMode fileMode;
        
        [Obfuscation(Exclude=true)]
        private FileAccess fileAccess;

        [Obfuscation(Exclude=true)]
        private string streamType;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLoadingEventArgs"/> class. 
        /// </summary>
        public StreamLoadingEventArgs()
            : this(string.Empty, string.Empty, null, FileMode.Open, FileAccess.Read)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLoadingEventArgs"/> class. 
        /// </summary>
        /// <param name="alternateStreamName">
        /// Name of the alternate stream.
        /// </param>
        /// <param name="streamType">
        /// Type of stream.
        /// </param>
        public StreamLoadingEventArgs(string alternateStreamName, string streamType)
            : this(alternateStreamName, streamType, null, FileMode.Open, FileAccess.Read)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLoadingEventArgs"/> class. 
        /// </summary>
        /// <param name="alternateStreamName">
        /// Name of the alternate stream.
        /// </param>
        /// <param name="alternateStream">
        /// The alternate stream.
        /// </param>
        /// <param name="fileMode">
        /// The file mode.
        /// </param>
        /// <param name="fileAccess">
        /// The file access.
        /// </param>
        public StreamLoadingEventArgs(string alternateStreamName, Stream alternateStream, FileMode fileMode, FileAccess fileAccess)
            : this(alternateStreamName, string.Empty, alternateStream, fileMode, fileAccess)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLoadingEventArgs"/> class. 
        /// </summary>
        /// <param name="alternateStreamName">
        /// Name of the alternate stream.
        /// </param>
        /// <param name="streamType">
        /// Type of stream.
        /// </param>
        /// <param name="alternateStream">
        /// The alternate stream.
        /// </param>
        /// <param name="fileMode">
        /// The file mode.
        /// </param>
        /// <param name="fileAccess">
        /// The file access.
        /// </param>
        public StreamLoadingEventArgs(string alternateStreamName, string streamType, Stream alternateStream, FileMode fileMode, FileAccess fileAccess)
        {
            // Shorter constructors fill omitted values with empty strings, a null stream,
            // FileMode.Open and FileAccess.Read. Nothing is validated; nulls are stored as given.
            this.alternateStreamName = alternateStreamName;
            // The only place streamType is set; it has no setter, and the four-argument
            // constructor leaves it empty.
            this.streamType = streamType;
            // Only a reference is held; these arguments never open, close or dispose the stream.
            this.alternateStream = alternateStream;
            this.fileMode = fileMode;
            this.fileAccess = fileAccess;
        }

        /// <summary>
        /// Gets or sets the name of the alternate stream.
        /// </summary>
        /// <value>The name of the alternate stream.</value>
        public string AlternateStreamName
        {
            get { return alternateStreamName; }
            set { alternateStreamName = value; }
        }

        /// <summary>
        /// Gets or sets the alternate stream.
        /// </summary>
        /// <value>The alternate stream.</value>
        public Stream AlternateStream
        {
            get { return alternateStream; }
            set { alternateStream = value; }
        }

        /// <summary>
        /// Gets or sets the file mode.
        /// </summary>
        /// <value>The file mode.</value>
        public FileMode FileMode
        {
            // Not checked against FileAccess here; FileStream rejects some pairs, such as
            // FileMode.Append with FileAccess.Read.
            get { return fileMode; }
            set { fileMode = value; }
        }

        /// <summary>
        /// Gets or sets the file access.
        /// </summary>
        /// <value>The file access.</value>
        public FileAccess FileAccess
        {
            get { return fileAccess; }
            set { fileAccess = value; }
        }

        /// <summary>
        /// Gets the type of stream.
        /// </summary>
        public string StreamType
        {
            get { return streamType; }
        }
    }
}
