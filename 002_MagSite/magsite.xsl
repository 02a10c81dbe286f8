<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the interim XML of the ModulaF pages (default.modf, Content.modf, List.modf) into an HTML
     page: the main modules, then the side modules, each with its title and body. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:it="http://www.sellavio.co.jp/xmlns/modulaf/interim"
  xmlns:wr="http://www.sellavio.co.jp/xmlns/modulaf/wordref"
  xmlns:h="http://www.w3.org/1999/xhtml"
  xmlns:peru="http://www.sellavio.co.jp/xmlns/peru/"
  exclude-result-prefixes="it wr h peru">
<xsl:output method="html" encoding="utf-8" doctype-public="-//W3C//DTD HTML 4.01 Transitional//EN" />

<xsl:param name="hostUriPath" />
<xsl:param name="mf_dbase" />

<xsl:template match="/it:modulafContent">
  <html>
  <head>
    <title><xsl:apply-templates select="it:module[@primary='true']/it:title" mode="text" /> - <xsl:value-of select="it:module/it:siteName" /></title>
    <link rel="stylesheet" type="text/css" href="default.css" />
  </head>
  <body>
    <div class="main">
      <xsl:apply-templates select="it:module[@layout='main']" />
      <xsl:apply-templates select="it:div" />
      <xsl:apply-templates select="it:returnURI" />
    </div>
    <div class="side">
      <xsl:apply-templates select="it:module[@layout='side']" />
      <p><a href="Admin.aspx">管理ページ</a></p>
    </div>
  </body>
  </html>
</xsl:template>

<xsl:template match="it:module">
  <div class="module {@id}"><xsl:apply-templates select="*" /></div>
</xsl:template>

<!-- Titles and the words the handlers name -->
<xsl:template match="it:module/it:title">
  <xsl:choose>
    <xsl:when test="../@primary = 'true'"><h1><xsl:apply-templates /></h1></xsl:when>
    <xsl:otherwise><h2><xsl:apply-templates /></h2></xsl:otherwise>
  </xsl:choose>
</xsl:template>
<xsl:template match="it:title" mode="text"><xsl:apply-templates /></xsl:template>
<xsl:template match="wr:allKeywordList">全キーワード一覧</xsl:template>
<xsl:template match="wr:subKeywordList">下位キーワード一覧</xsl:template>
<xsl:template match="wr:sameCategoryList">同じカテゴリのコンテンツ</xsl:template>
<xsl:template match="wr:trackBackUriForThisContent">このコンテンツのトラックバックURI</xsl:template>
<xsl:template match="wr:copyright" mode="xhtml" />
<xsl:template match="wr:keywordTopURI" mode="xhtml">default.modf<xsl:if test="@keywordIdentifier != ''">?s=<xsl:value-of select="@keywordIdentifier" /></xsl:if></xsl:template>

<!-- Keywords: ▲→A→B, each level a link to its cover page -->
<xsl:template name="keywordQuery">
  <xsl:param name="item" />
  <xsl:choose>
    <xsl:when test="$item/@code != ''">?s=<xsl:value-of select="$item/@code" /></xsl:when>
    <xsl:when test="not($item/preceding-sibling::it:item)" />
    <xsl:otherwise>?kw=<xsl:for-each select="$item/preceding-sibling::it:item | $item"><xsl:if test="position() &gt; 1">/</xsl:if><xsl:value-of select="it:title" /></xsl:for-each></xsl:otherwise>
  </xsl:choose>
</xsl:template>

<xsl:template match="it:keyword">
  <p class="keyword"><xsl:for-each select="it:item">
    <xsl:if test="position() &gt; 1">→</xsl:if>
    <a><xsl:attribute name="href">default.modf<xsl:call-template name="keywordQuery"><xsl:with-param name="item" select="." /></xsl:call-template></xsl:attribute><xsl:value-of select="it:title" /></a>
  </xsl:for-each></p>
</xsl:template>

<!-- One content's own parts -->
<xsl:template match="it:module/it:contentID" />
<xsl:template match="it:module/it:date"><p class="date"><xsl:value-of select="." /></p></xsl:template>
<xsl:template match="it:author"><p class="author">著者: <xsl:value-of select="it:name" /></p></xsl:template>
<xsl:template match="it:module/it:totalAccessCount"><p class="count">累計 <xsl:value-of select="." /> 回、最近 <xsl:value-of select="../it:recentlyAccessCount" /> 回読まれました</p></xsl:template>
<xsl:template match="it:module/it:recentlyAccessCount" />
<xsl:template match="it:iconPicture"><p><img src="{.}" alt="" /></p></xsl:template>
<xsl:template match="it:module[it:contentID = '']" priority="1">
  <div class="module {@id}"><h1>コンテンツがありません</h1><p>指定されたコンテンツは見つかりませんでした。</p></div>
</xsl:template>

<!-- Bodies: XHTML is copied, the interim parts inside it are resolved -->
<xsl:template match="it:body"><div class="body"><xsl:apply-templates mode="xhtml" /></div></xsl:template>
<xsl:template match="h:*" mode="xhtml">
  <xsl:element name="{local-name()}">
    <xsl:copy-of select="@*" />
    <xsl:apply-templates mode="xhtml" />
  </xsl:element>
</xsl:template>
<xsl:template match="it:attribute" mode="xhtml">
  <xsl:attribute name="{it:name}"><xsl:apply-templates select="it:value/node()" mode="xhtml" /></xsl:attribute>
</xsl:template>
<xsl:template match="it:whiteSeparatorBetweenParagraphs" mode="xhtml"><div class="spaceBetweenPara"></div></xsl:template>
<xsl:template match="it:pictureFileMenu" mode="xhtml">
  <xsl:variable name="pic">Pic.aspx?id=<xsl:value-of select="ancestor::it:module/it:contentID" />&amp;n=<xsl:value-of select="@fileNumber" />&amp;w=</xsl:variable>
  <p class="attachMenu">
    <a href="{$pic}{it:sizes/it:size[@suggestedSize='true']/@width}"><img src="{it:thumbNailUri}" alt="{it:description}" /><xsl:text> </xsl:text><xsl:value-of select="it:description" /></a>
    <xsl:for-each select="it:sizes/it:size"> [<a href="{$pic}{@width}"><xsl:value-of select="@width" />x<xsl:value-of select="@height" /></a>]</xsl:for-each>
  </p>
</xsl:template>
<xsl:template match="it:attachedFileMenu" mode="xhtml">
  <p class="attachMenuForNormal"><a href="{it:uri}"><xsl:value-of select="it:description" /></a></p>
</xsl:template>

<!-- Lists of contents and keywords -->
<xsl:template match="it:referList"><ul class="referList"><xsl:apply-templates select="it:item" /></ul></xsl:template>
<xsl:template match="it:referList/it:item[it:contentID]" priority="1">
  <li>
    <xsl:if test="it:rank"><xsl:value-of select="it:rank" />. </xsl:if>
    <a href="Content.modf?id={it:contentID}"><xsl:value-of select="it:title" /></a>
    (<xsl:value-of select="it:date" /><xsl:if test="it:totalAccessCount">, 累計 <xsl:value-of select="it:totalAccessCount" /> 回</xsl:if>)
    <xsl:apply-templates select="it:keyword" />
    <p class="summary"><xsl:value-of select="it:summary" /></p>
  </li>
</xsl:template>
<xsl:template match="it:referList/it:item">
  <xsl:variable name="query"><xsl:call-template name="keywordQuery"><xsl:with-param name="item" select="it:keyword/it:item[last()]" /></xsl:call-template></xsl:variable>
  <li>
    <xsl:if test="it:rank"><xsl:value-of select="it:rank" />. </xsl:if>
    <a href="default.modf{$query}"><xsl:value-of select="it:keyword/it:item[last()]/it:title" /></a>
    [<a href="List.modf{$query}">全リスト</a>]
    <xsl:if test="it:lastUpdatedDate"> 最終更新 <xsl:value-of select="it:lastUpdatedDate" /></xsl:if>
    <xsl:if test="it:totalAccessCount"> 累計 <xsl:value-of select="it:totalAccessCount" /> 回</xsl:if>
  </li>
</xsl:template>

<xsl:template match="it:contentNavigation">
  <xsl:for-each select="it:keyword/it:item">
    <p class="navigation">
      <a><xsl:attribute name="href">default.modf<xsl:call-template name="keywordQuery"><xsl:with-param name="item" select="." /></xsl:call-template></xsl:attribute><xsl:value-of select="it:title" /></a>:
      <xsl:if test="it:prev"> 前: <a href="Content.modf?id={it:prev/it:contentID}"><xsl:value-of select="it:prev/it:title" /></a></xsl:if>
      <xsl:if test="it:next"> 次: <a href="Content.modf?id={it:next/it:contentID}"><xsl:value-of select="it:next/it:title" /></a></xsl:if>
    </p>
  </xsl:for-each>
</xsl:template>

<!-- TrackBack -->
<xsl:template match="it:trackBackList">
  <h2>トラックバック</h2>
  <xsl:for-each select="it:item">
    <div class="tbentry">
      <p><xsl:value-of select="it:date" /> <a href="{it:uri}"><xsl:value-of select="it:title" /></a> From: <xsl:value-of select="it:from" /></p>
      <p><xsl:value-of select="it:digest" /></p>
    </div>
  </xsl:for-each>
</xsl:template>
<xsl:template match="it:trackBackURI"><p class="trackBackURI"><xsl:value-of select="$hostUriPath" />tb.aspx/<xsl:value-of select="../it:contentID" /></p></xsl:template>

<!-- Products -->
<xsl:template match="it:peruList | it:shortPeruList"><xsl:apply-templates select="it:item" /></xsl:template>
<xsl:template match="it:peruList/it:item | it:shortPeruList/it:item">
  <div class="peru">
    <xsl:for-each select=".//peru:Details">
      <h3><xsl:value-of select="peru:ProductName" /></h3>
      <xsl:if test="peru:ImageUrlMedium != ''"><p><img src="{peru:ImageUrlMedium}" alt="{peru:ProductName}" /></p></xsl:if>
      <xsl:if test="not(ancestor::it:shortPeruList)">
        <table class="peruList"><xsl:for-each select="*[local-name() != 'ProductName' and local-name() != 'ImageUrlMedium']">
          <tr><td><xsl:value-of select="local-name()" /></td><td><xsl:value-of select="." /></td></tr>
        </xsl:for-each></table>
      </xsl:if>
    </xsl:for-each>
    <xsl:if test="it:peruPurchaseLink != ''"><p><a href="{it:peruPurchaseLink}">この商品を購入する</a></p></xsl:if>
    <xsl:for-each select="it:error">
      <h3><xsl:value-of select="it:title" /></h3>
      <xsl:apply-templates select="it:body" />
    </xsl:for-each>
  </div>
</xsl:template>

<!-- Side parts -->
<xsl:template match="it:administrator"><p>管理者: <xsl:value-of select="it:name" /><xsl:text> </xsl:text><img class="contact" src="{it:email/@pngImageUri}" alt="連絡先" /></p></xsl:template>
<xsl:template match="it:siteName"><p class="siteName"><a href="default.modf"><xsl:value-of select="." /></a></p></xsl:template>
<xsl:template match="it:rss"><p><a href="rss.aspx">RSS 1.0</a></p></xsl:template>
<xsl:template match="it:gamerTag"><p>Gamer Tag: <xsl:value-of select="@name" /></p></xsl:template>
<xsl:template match="it:adsByGoogle | it:adsByGoogleSearch" />

<!-- A long page split by ModulaF: links to its parts -->
<xsl:template match="it:div">
  <p class="pages">ページ:
    <xsl:call-template name="pageLinks"><xsl:with-param name="n" select="1" /><xsl:with-param name="all" select="@all" /><xsl:with-param name="current" select="@number" /></xsl:call-template>
  </p>
</xsl:template>
<xsl:template name="pageLinks">
  <xsl:param name="n" /><xsl:param name="all" /><xsl:param name="current" />
  <xsl:choose>
    <xsl:when test="$n = $current"> [<xsl:value-of select="$n" />]</xsl:when>
    <xsl:otherwise> <a href="{$mf_dbase}mf_d={$n}"><xsl:value-of select="$n" /></a></xsl:otherwise>
  </xsl:choose>
  <xsl:if test="$n &lt; $all">
    <xsl:call-template name="pageLinks"><xsl:with-param name="n" select="$n + 1" /><xsl:with-param name="all" select="$all" /><xsl:with-param name="current" select="$current" /></xsl:call-template>
  </xsl:if>
</xsl:template>
<xsl:template match="it:returnURI"><p><a href="{.}">戻る</a></p></xsl:template>

<xsl:template match="it:*" />
</xsl:stylesheet>
