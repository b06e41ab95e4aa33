<%@ WebService Language="C#" CodeBehind="AvailabilityService.asmx.cs" Class="ElreDor.Calendar.AvailabilityService" %>
