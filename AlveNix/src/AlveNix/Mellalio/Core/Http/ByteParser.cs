using System;
using AlveNix.Mellalio.Core.Util;

namespace AlveNix.Mellalio.Core.Http
{
	internal class ByteParser
	{
		private byte[] _bytes;
		private int _pos;

		internal ByteParser(Byte[] bytes)
		{
      _bytes = bytes;
      _pos = 0;
		}

		internal int CurrentOffset
		{
		  get { return _pos; }
		}
    
		internal ByteString ReadLine()
		{
		  ByteString retVal = null;
		  
		  for (var i = _pos; i < _bytes.Length; ++i)
		  {
		    if (_bytes[i] == 10)
		    {
		      var lineLen = i - _pos;
		      if (lineLen > 0 && _bytes[i - 1] == 13)
		      {
		        --lineLen;
		      }
		      retVal = new ByteString(_bytes, _pos, lineLen);
		      _pos = i + 1;
		      return retVal;
		    }
		  }
		  
		  return null;
		}
	}
}
