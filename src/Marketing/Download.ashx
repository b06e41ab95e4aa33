<%@ WebHandler Language="C#" CodeBehind="Download.ashx.cs" Class="ElreDor.Marketing.Download" %>
