<%@ Application Language="C#" Inherits="AppApi.WebApiApplication" %>
