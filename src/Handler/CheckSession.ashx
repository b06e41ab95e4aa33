<%@ WebHandler Language="C#" CodeBehind="CheckSession.ashx.cs" Class="ElreDor.Handler.CheckSession" %>
