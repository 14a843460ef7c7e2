<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.DownloadRssFeed" AutoEventWireup="false" %>
