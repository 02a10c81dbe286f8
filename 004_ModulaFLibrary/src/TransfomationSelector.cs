/*
 * Loads selector XML files into an ordered array of TransformationInfo entries and returns the
 * first entry whose pattern matches a user agent. XslTransform objects are loaded from the
 * transformation search path and cached under the lowercased file name. The static fields are
 * filled from FileLayout when the type initializes. Reset swaps the paths, clears the cache and
 * reloads the selectors.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

namespace ModulaFLibrary
{
  public class TransfomationSelector{
    private static Hashtable transformationCache = new Hashtable();
    private static string[] transformationPaths = FileLayout.GetTransformationPath();
    private static TransformationInfo[] transformationSelectorInfos = LoadTransformationSelectorFiles(FileLayout.GetTransformationSelectorFile());

    public static void Reset(string transformationPath, string transformationSelectorFile)
    {
      transformationPaths = Util.PathExtractor(transformationPath);
      transformationCache.Clear();
      transformationSelectorInfos 
          = LoadTransformationSelectorFiles(Util.PathExtractor(transformationSelectorFile));
    }

    /// <summary>
    /// Returns the file's path in the first folder that contains it, or String.Empty when none
    /// does.
    /// </summary>
    public static string FindXslTransform(string filename){
      foreach(string folder in transformationPaths){
	string path = System.IO.Path.Combine(folder, filename);
	if(System.IO.File.Exists(path)){
	  return path;
	}
      }
      return String.Empty;
    }
    
    private static XslTransform rawGetXslTransform(string filename){
      XslTransform result = ((XslTransform)transformationCache[filename.ToLower()]);
      // A stylesheet that fails to load throws before it is cached, so the next call tries again.
      if(result == null){
	string temp 
	    = FindXslTransform(filename);
	if(temp == String.Empty){
	  throw new ApplicationException(filename + "が見付かりません。");
	}
	Logger.Write("try to load " + temp);
	result = new XslTransform();
	result.Load(temp);
	transformationCache[filename.ToLower()] = result;
      }
      return result;
    }

    /// <summary>
    /// Only FormatException falls back to the default, so "abc" yields defaultValue; an
    /// OverflowException still propagates.
    /// </summary>
    private static int intParserWithIgnoreFormatException(string s, int defaultValue){
      try{
	return int.Parse(s);
      }catch(FormatException){
	return defaultValue;
      }
      
    }
    
    /// <summary>
    /// Streams the file and reacts only to elements in the Util.XmlnsUserAgents namespace. An item
    /// start tag begins an entry with default values, and any other start tag clears the text
    /// buffer. A field's end tag stores the buffered text, and the item's end tag appends the
    /// finished entry. Resolvers are null and validation is off, so no external resources are
    /// fetched.
    /// </summary>
    private static void loadTransformationSelectorFile(string selectorPath, ArrayList list){
      XmlTextReader textReader = new XmlTextReader(selectorPath);
      textReader.XmlResolver = null;
      XmlValidatingReader reader = new XmlValidatingReader(textReader);
      try{
	reader.XmlResolver = null;
	reader.ValidationType = ValidationType.None;

	StringBuilder temp = new StringBuilder();
	TransfomationParseInterim newInfo = new TransfomationParseInterim();
	while(reader.Read()){
	  if(reader.NamespaceURI == Util.XmlnsUserAgents){
	    if(reader.NodeType == XmlNodeType.Element){
	      if(reader.LocalName == "item"){
		// The buffer is not cleared here; each field starts from its own start tag's reset.
		newInfo = new TransfomationParseInterim();
	      }else{
		temp.Length = 0;
	      }
	    }else if(reader.NodeType == XmlNodeType.EndElement){
	      switch(reader.LocalName){
		case "rexp":
		  newInfo.RExp = temp.ToString();
		  break;
		case "filename":
		  newInfo.Filename = temp.ToString();
		  break;
		case "contentType":
		  newInfo.ContentType = temp.ToString();
		  break;
		case "divideLength":
		  newInfo.DivideLength = intParserWithIgnoreFormatException(temp.ToString(), newInfo.DivideLength);
		  break;
		case "divideInvoke":
		  newInfo.DivideInvoke = intParserWithIgnoreFormatException(temp.ToString(), newInfo.DivideInvoke);
		  break;
		case "externalModule":
		  // These flags need exact values; any other text leaves them false.
		  newInfo.isModuleExternal = (temp.ToString() == "external");
		  break;
		case "shouldModule":
		  newInfo.ignoreShouldModule = (temp.ToString() == "ignore");
		  break;
		case "mayModule":
		  newInfo.ignoreMayModule = (temp.ToString() == "ignore");
		  break;
		case "item":
		  Logger.Write("adding rexp=" + newInfo.RExp + " filename=" + newInfo.Filename);
		  // Entries are appended in file order, and the files in the order given, which sets match
		  // priority.
		  list.Add(new TransformationInfo(newInfo));
		  break;
	      }
	    }
	  }
	  if(reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA){
	    temp.Append(reader.Value);
	  }
	}
	Logger.Write("load completed");
      }finally{
	reader.Close();
	Logger.Write("load closed");
      }
    }
    
    public static TransformationInfo[] LoadTransformationSelectorFiles(string[] selectorPaths){
      ArrayList list = new ArrayList();
      foreach(string selectorPath in selectorPaths){
	Logger.Write("try to load " + selectorPath + " as transformation");
	// Missing files are skipped after the attempt is logged.
	if(System.IO.File.Exists(selectorPath)){
	  loadTransformationSelectorFile(selectorPath, list);
	}
      }
      return (TransformationInfo[])(list.ToArray(typeof(TransformationInfo)));
    }

    public static XslTransform GetXslTransform(TransformationInfo info){
      return rawGetXslTransform(info.FileName);
    }

    public static TransformationInfo GetTransformationInfo(string userAgent){
      foreach(TransformationInfo info in transformationSelectorInfos){
	// Regex.Match searches anywhere in the string, so a pattern matches if it occurs anywhere in
	// the user agent. The first entry to match wins.
	if(info.CompiledRExp.Match(userAgent).Success){
	  return info;
	}
      }
      throw new ApplicationException("User-Agent: " + userAgent + "に対応する変換が見付かりませんでした。");
    }
  }
}
