/*
 * Splits a semicolon-separated path list in which double quotes shield semicolons, and rewrites
 * query strings by dropping one named parameter. BuildUriBaseForTranslation chains onto
 * RemoveUriParam, then adds '?' or '&' so a new parameter can be appended.
 */
using System;
using System.Text;
using System.Collections;

namespace ModulaFLibrary
{
  public class Util{
    public const string XmlnsInterim = "http://www.sellavio.co.jp/xmlns/modulaf/interim";
    public const string XmlnsUserAgents = "http://http://www.sellavio.co.jp/xmlns/modulaf/useragents";
    public const string XmlnsXhtml = "http://www.w3.org/1999/xhtml";
  
  
    public static string[] PathExtractor(string src){
      ArrayList list = new ArrayList();
      StringBuilder piece = new StringBuilder();
      bool inner = false;

      src = src.Trim();
      for(int index = 0; index < src.Length; index ++){
	char c = src[index];
	// Quotes toggle inner, so a semicolon inside quotes stays in the piece. For example, a;"b;c"
	// yields "a" and "b;c" once the quotes are stripped below.
	if(inner == false && c == ';'){
	  list.Add(piece.ToString());
	  piece.Length = 0;
	}else{
	  if(c =='"'){
	    inner = !inner;
	  }
	  piece.Append(c);
	}
      }
      // A trailing semicolon adds no empty final entry, but ";;" in the middle does.
      if(piece.Length > 0){
	list.Add(piece.ToString());
      }

      string[] paths = new string[list.Count];
      for(int index = 0; index < list.Count; index ++){
	StringBuilder temp = new StringBuilder();
	src = ((string)list[index]).Trim();
	for(int counter = 0; counter < src.Length; counter ++){
	  char c = src[counter];
	  if(c!='"'){
	    temp.Append(c);
	  }
	}
	paths[index] = temp.ToString();
      }	
      return paths;
    }

    public static string RemoveUriParam(string uri, string paramNameWithEqual){
      int paramStart = uri.IndexOf(paramNameWithEqual);
      // A match is kept only at index 0 or right after '?' or '&'.
      while(paramStart > 0 && uri[paramStart - 1] != '?' && uri[paramStart - 1] != '&'){
	paramStart = uri.IndexOf(paramNameWithEqual, paramStart + 1);
      }
      if(paramStart >= 0){
	int paramEnd = paramStart;
	// Consumes up to and including the next '&'. For example, removing "a=" from p?a=1&b=2 gives
	// p?b=2.
	while(paramEnd < uri.Length){
	  if(uri[paramEnd] == '&'){
	    paramEnd ++;
	    break;
	  }
	  paramEnd ++;
	}
	uri = uri.Substring(0, paramStart) + uri.Substring(paramEnd);
	// Removing the last parameter leaves a dangling '?' or '&', which is trimmed here.
	if(uri.EndsWith("?") || uri.EndsWith("&")){
	  uri = uri.Substring(0, uri.Length - 1);
	}
      }
      return uri;
    }

    public static string BuildUriBaseForTranslation(string uri, string paramNameWithEqual){
      uri = RemoveUriParam(uri, paramNameWithEqual);
      if(uri.IndexOf('?')>=0){
	return uri+'&';
      }else{
	return uri+'?';
      }
    }
  }
}
