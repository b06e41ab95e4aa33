<%@ Application Codebehind="Global.asax.cs" Inherits="ElreDor.Global" Language="C#" %>
