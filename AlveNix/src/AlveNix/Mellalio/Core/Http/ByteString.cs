using System;
using System.Text;

namespace AlveNix.Mellalio.Core.Http
{
	internal class ByteString
	{
	  private byte[] _bytes;
	  private int _offset;
	  private int _length;

	  public ByteString(byte[] bytes, int offset, int length)
	  {
	    _bytes = bytes;
      _offset = offset;
      _length = length;
	  }

    public override string ToString()
    {
      return GetString();
    }
		public byte[] Bytes
		{
		  get { return _bytes; }
		}
    
		public bool IsEmpty
		{
		  get { return _bytes == null || _length == 0; }
		}
    
		public int Length
		{
		  get { return _length; } 
		}
    
		public int Offset
		{
		  get { return _offset; }
		}
    
		public byte this[int index]
		{
		  get { return _bytes[_offset + index]; }
		}
    
		public string GetString()
		{
		  return GetString(Encoding.UTF8);
		}

		public string GetString(Encoding enc)
		{
		  if (IsEmpty) { return String.Empty; }
		  return enc.GetString(_bytes, _offset, _length);
		}
	}
}
