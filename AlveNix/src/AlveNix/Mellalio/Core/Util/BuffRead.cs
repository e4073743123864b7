using System;
using System.IO;

namespace AlveNix.Mellalio.Core.Util
{
	/// <summary>
	/// xamarin.ios does not structure straight stream reading properly,
	/// so the code below is to help ensure stream reading on the Xam.iOS
	/// platform properly.  One idea is not to use this buff read on Xam.iOS
	/// but Xam.Android is probably ok.
	/// </summary>
	sealed internal class BuffRead
	{
		Stream _stream;
		const int MAX_BUFF_SIZE = 4096;

		public BuffRead(Stream stream)
		{
			_stream = stream;
		}

		/// <summary>
		/// Blocks until exactly count bytes are stored from buffer[offset] onward or the stream
		/// ends; it never returns after a partial read.
		/// </summary>
		public void BufferedRead(byte[] buffer, int offset, int count)
		{
			int numRead = 0;
			int readBytes;

			do
			{
				// Read may return fewer bytes than asked, so each pass continues where the last
				// one stopped; a return of 0 ends the loop.
				numRead += readBytes = _stream.Read(buffer, offset + numRead, count - numRead);
			} while (readBytes > 0 && numRead < count);

			// For example, count 100 with the stream ending after 60 bytes throws with 40 left to
			// read; the 60 bytes already read stay in buffer.
			if (numRead != count)
			{
				throw new EndOfStreamException(
					String.Format("BufferedRead() end of stream reached with {0} bytes left to read",
						count - numRead));
			}
		}

		/// <summary>
		/// This is a timid method in that it will accept any amount of data
		/// less than it is request to accept, including 0.  It is meant to have the property
		/// that it only returns what is available at the moment it was called.
		/// If peeking into a socket or a file, the method is not supposed to block
		/// although with some I/O streams it is unavoidable that the call will block.
		/// The intent behind this method is one that can assist in a transition
		/// to a multithreaded scenario in the future where a Peek reader is desired in a socket
		/// stream on a transport where the TCP socket stream is not available to 
		/// execute a Select() system call. The Xamarin location of a TCP socket stream
		/// not available for Select() is a good deal of the reason why this method
		/// was created. The timid method will return as little as a single byte from the 
		/// TCP socket or perhaps none if EAGAIN was received on the socket from iOS,
		/// which is likely the case.
		/// 
		/// The intent behind Peek on the TCP socket is to not block on a read
		/// in the case where a new message from the host has arrived.  Instead,
		/// if a new message is received, the thread will perform some work on that.
		/// If no new message is received, the thread will be knowing that it
		/// is not blocked on the read from the device and can proceed to 
		/// send a message down to the host.  The primitive nature of this
		/// messaging system does not allow for an asynchronous message to be sent
		/// from the host to the device, such as when an IP address changes for a device,
		/// and the host needs to notify the device of an IP Address change.
		/// 
		/// Using Peek allows to decouple the Send and Receive timing and allows
		/// only some data to be read back at a time. When a device goes to sleep
		/// it is possible that the TCP socket did not get closed and is waiting around.
		/// When the device wakes up it will need to determine that a missed response
		/// is what occurred and re-issue its messages as needed if that was the case.
		/// </summary>
		/// <returns>The available.</returns>
		public byte[] ReadAvailable()
		{
			if (_stream != null)
			{
				// At most 4096 bytes per call; anything beyond that stays in the stream for the
				// next call.
				byte[] readAvailableBuffer = new byte[MAX_BUFF_SIZE];

				int readBytes;

				// Xamarin.iOS will never return 0 from a socket unless the host end is disconnected
				// I will code for 0 being returned because this can in fact be a normal result.
				if ((readBytes = _stream.Read(readAvailableBuffer, 0, MAX_BUFF_SIZE)) == 0)
				{
					// A zero-byte read throws, so this method never returns an empty array.
					throw new EndOfStreamException("ReadAvailable() cannot read data from stream");
				}

				// Trims to the bytes read, so 10 bytes give a 10-byte array; a full read returns
				// the 4096-byte buffer itself.
				if (readBytes < MAX_BUFF_SIZE)
				{
					byte[] bytesAvailable = new byte[readBytes];
					for (int i = 0; i < readBytes; i++)
					{
						bytesAvailable[i] = readAvailableBuffer[i];
					}

					return bytesAvailable;
				}

				return readAvailableBuffer;
			}

			// A null stream yields null rather than an exception.
			return null;
		}
	}
}
