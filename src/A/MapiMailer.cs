/*
 * Queues recipients and attachment files in lists, and SendMail copies them into unmanaged arrays
 * of Simple MAPI structures. It then calls MAPISendMail with MAPI_DIALOG and zero session and
 * window handles. A finally block frees those arrays and empties the lists, so each send needs its
 * recipients and files added again. The return code of the call is stored in a private field
 * rather than returned. An exception from the call still reaches the caller, after cleanup has
 * run.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;


namespace A
{
    /// <summary>
    /// Sends mail with file attachments through Simple MAPI.
    /// </summary>
	public class MapiMailer
    {
        /// <summary>
        /// Sends one message through the system mail client, with recipients added by addTo and
        /// file attachments added by addAttachment. All state is cleared after every SendMail.
        /// </summary>
        public MapiMailer()
        {
        }

        // Constants....
        public const int MAPI_LOGON_UI		= 0x00000001;
        public const int MAPI_NEW_SESSION		= 0x00000002;
        public const int MAPI_FORCE_DOWNLOAD       = 0x00001000;
        public const int MAPI_LOGOFF_SHARED       = 0x00000001;
        /// <summary>
        /// The message is a sequential class passed by reference. With the default character set
        /// its string fields marshal as ANSI, and its IntPtr fields must already point at filled
        /// unmanaged arrays.
        /// </summary>
        [DllImport("MAPI32.DLL")]
        static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);
        public const int	MAPI_LOGOFF_UI  = 0x00000002;
        public const int	MAPI_DIALOG  = 0x00000008;
        public const int	MAPI_UNREAD_ONLY = 0x00000020;
        public const int	MAPI_GUARANTEE_FIFO = 0x00000100;
        public const int	MAPI_ENVELOPE_ONLY = 0x00000040;
        public const int	MAPI_PEEK = 0x00000080;
        public const int	MAPI_BODY_AS_FILE = 0x00000200;
        public const int	MAPI_SUPPRESS_ATTACH = 0x00000800;
        public const int	MAPI_AB_NOMODIFY = 0x00000400;

        //Attachment Flags
        public const int	MAPI_OLE = 0x00000001;
        public const int	MAPI_OLE_STATIC = 0x00000002;

        //Recipient Class
        public const int	MAPI_TO = 0x00000001;
        public const int    MAPI_CC = 0x00000002;

        public const int	MAPI_SENT = 0x00000004;
        /// <summary>
        /// attachmentPaths and attachmentNames are parallel lists: entry i of each describes the
        /// same file.
        /// </summary>
        ArrayList attachmentPaths = new ArrayList();
        ArrayList attachmentNames = new ArrayList();
        /// <summary>
        /// Holds Recipient objects in the order addTo was called, which is the order they reach the
        /// mail client.
        /// </summary>
        ArrayList recipients = new ArrayList();

        private MapiMessage	myMessage = null;
        /// <summary>
        /// Holds the return code of the most recent MAPISendMail call.
        /// </summary>
        private int dwErrCode;

        //  Private constants used within this class
        private const int	RECIP_ORIG = 0;
        private const int   RECIP_TO= 0x00000001;
        private const int	RECIP_CC = 0x00000002;
        private const int	RECIP_BCC = 0x00000003;

        /// <summary>
        /// Simple MAPI attaches the file at pathName and shows it under fileName.
        /// </summary>
        public void addAttachment(string pathName, string fileName) 
        {
            // Both lists grow together so GetAttachmentArray can pair path and display name by
            // index.
            attachmentPaths.Add(pathName);
            attachmentNames.Add(fileName);

        }
        public ArrayList getAttachments() 
        {
            // Returns the live list rather than a copy. Changes made by the caller affect the next
            // send, and Reset empties it.
            return this.attachmentPaths;
        }
    
        public void addTo(string name, string address, bool isCC)
        {
            Recipient o = new Recipient();
            // MAPI_CC when isCC is true, otherwise MAPI_TO. This method offers no blind-copy
            // option.
            if ( isCC == true) 
            {
                o.recipientClass = MAPI_CC;
            } 
            else 
            {
                o.recipientClass = MAPI_TO;
            }
            o.name = name;
            o.address = address;
            this.recipients.Add(o);
        }

        //  Public Functions

        public void
        SendMail( string subject, string text )
        {
            // Initialize structures...

            myMessage = new MapiMessage();
            myMessage.subject = subject;
            myMessage.noteText = text;

            // GetRecipientArray builds the recipients from addTo, and GetAttachmentArray builds
            // the attachments from addAttachment. Each one also fills in the count that Simple MAPI
            // reads next to its pointer.
            myMessage.recips = GetRecipientArray(
                out myMessage.recipCount);

            myMessage.files = GetAttachmentArray(
                out myMessage.fileCount);
            // Send the message...
            try
            {
                // MAPI_DIALOG brings up the client's compose dialog. The zero handles mean no
                // existing session and no parent window are supplied.
                dwErrCode = MAPISendMail(	new IntPtr(),
                                         new IntPtr(),
                                         myMessage,
                                         MAPI_DIALOG,
                                         0);
            }
            finally
            {
                // Cleanup must run before Reset, because it reads myMessage and Reset sets that to
                // null.
                Cleanup();
                Reset();
            }
        }
        private IntPtr GetAttachmentArray(out int fileCount)
        {
            fileCount = 0;
            if(this.attachmentPaths == null) 
            {
                return IntPtr.Zero;
            }
            int fileDescSize = Marshal.SizeOf( typeof( MapiFileDesc ) );
            // An empty list, or one with more than 100 entries, yields a zero pointer and a zero
            // count. For example, 101 queued files send none at all.
            if (this.attachmentPaths.Count <= 0 || this.attachmentPaths.Count> 100) 
            {
                return IntPtr.Zero;
            }
            // One block holds the descriptors back to back. With 3 files of size s it takes 3*s
            // bytes, written at offsets 0, s and 2s.
            IntPtr fileArray = Marshal.AllocHGlobal(attachmentPaths.Count * fileDescSize);
            // One managed descriptor is reused for every entry. Each StructureToPtr copies its
            // current strings out, so later changes don't alter entries already written, and
            // position -1 applies to all of them.
            MapiFileDesc fileDesc = new MapiFileDesc();
            fileDesc.position = -1;

            IntPtr fileArrayPtr = fileArray ;
            for (int i=0;  i<attachmentPaths.Count ; i++) 
            {
                fileDesc.pathName = (String)attachmentPaths[i];
                fileDesc.fileName = (String)attachmentNames[i];

                // false because the block is fresh from AllocHGlobal and holds no earlier strings
                // that would need freeing first.
                Marshal.StructureToPtr(fileDesc, fileArrayPtr, false);
                fileArrayPtr += fileDescSize;
            }
            fileCount = attachmentPaths.Count;
            return fileArray;
        }
        private IntPtr GetRecipientArray(out int recipCount)
        {
            recipCount = 0;
            // With no recipients the message carries a zero pointer and a zero count.
            if (this.recipients.Count == 0)
            {
                return IntPtr.Zero;
            }

            int recipSize = Marshal.SizeOf(typeof (Recipient));
            IntPtr recipArray = Marshal.AllocHGlobal(recipients.Count*recipSize);
            IntPtr recipArrayPtr = recipArray;
            for (int i = 0; i < recipients.Count; i++)
            {
                // Copies each Recipient by value, so its name and address become unmanaged strings
                // that Cleanup later releases.
                Marshal.StructureToPtr(recipients[i] as Recipient, recipArrayPtr, false);
                recipArrayPtr += recipSize;
            }

            recipCount = recipients.Count;
            return recipArray;
        }
        //
        // Represents a message
        //
        [StructLayout(LayoutKind.Sequential)]
            internal class MapiMessage
        {
            /// <summary>
            /// Field order and types must match what MAPISendMail reads. recipCount and fileCount
            /// give the number of entries behind recips and files.
            /// </summary>
            public int     reserved;       
            public string      subject;        
            public string      noteText;       
            public string      messageType;    
            public string      dateReceived;   
            public string      conversationID; 
            public int      flags;          
            public IntPtr      originator = IntPtr.Zero;  
            public int      recipCount;     
            public IntPtr      recips = IntPtr.Zero;         
            public int      fileCount;      
            public IntPtr      files = IntPtr.Zero; 
        }

        //
        //  Represents a file attachment
        //
        [StructLayout(LayoutKind.Sequential)]
            internal class MapiFileDesc
        {
            /// <summary>
            /// The field order mirrors Simple MAPI's MapiFileDesc.
            /// </summary>
            public int		reserved;		  
            public int		flags;		      
            public int		position;        
            public string   pathName;   
            public string   fileName;         
            public IntPtr	pbExtension = IntPtr.Zero;           
        }

        [StructLayout(LayoutKind.Sequential)]
            public class Recipient
        {
            /// <summary>
            /// addTo fills only recipientClass, name and address, so eIDSize and entryID keep their
            /// zero defaults.
            /// </summary>
            public int reserved;
            public int recipientClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID = IntPtr.Zero;
        }
        /// <summary>
        /// Release all memory allocated for the recipient and attachment arrays
        /// </summary>
        private void Cleanup()
        {
            // Access recipient(s)
            if (myMessage.recips != IntPtr.Zero)
            {
                // Each entry is destroyed before the block is freed, so the strings StructureToPtr
                // allocated are released. Freeing only the block would leave them allocated.
                Type recipdesctype = typeof (Recipient);

                int recipsize = Marshal.SizeOf(recipdesctype);

                IntPtr recipptr = myMessage.recips;

                // recipCount is the number of entries written, so the walk stops exactly at the
                // end of the block.
                for (int ix = 0; ix < myMessage.recipCount; ix++)
                {
                    Marshal.DestroyStructure(recipptr, recipdesctype);

                    recipptr += recipsize;
                }

                Marshal.FreeHGlobal(myMessage.recips);
            }

            // Access file attachment(s)
            if (myMessage.files != IntPtr.Zero)
            {
                Type filedesctype = typeof (MapiFileDesc);
                
                int filedescsize = Marshal.SizeOf(filedesctype);

                IntPtr fileptr = myMessage.files;

                for (int ix = 0; ix < myMessage.fileCount; ix++)
                {
                    // Releases the pathName and fileName strings copied for each attachment.
                    Marshal.DestroyStructure(fileptr, filedesctype);

                    fileptr += filedescsize;
                }

                Marshal.FreeHGlobal(myMessage.files);
            }
        }

        public void Reset() 
        {
            // SendMail calls this after every send. A caller can also call it to drop queued items
            // without sending.
            this.attachmentPaths.Clear();
            this.attachmentNames.Clear();
            this.recipients.Clear();
            myMessage = null;
        }
	}
	
}
