<?xml version="1.0" encoding="utf-8"?>
<!-- WinBEAT files are posted record by record from /VELTEVIK/data, the shape the web service reads
     (application id and database, entity type and action, attribute id and value): files already
     in that shape pass through as they are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:copy-of select="/" />
  </xsl:template>
</xsl:stylesheet>
