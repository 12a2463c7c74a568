<%@ Application Codebehind="Global.asax.cs" Inherits="PlataformaOnline.MvcApplication" Language="C#" %>
