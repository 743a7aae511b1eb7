/*
 * Reads an HTML cover page once, at construction, into observable properties for a view. A missing
 * or unreadable file yields a short HTML error page instead of throwing.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace velneTo.ViewModel
{
    partial class PreviewCoverPageViewModel : BaseViewModel
    {
        public PreviewCoverPageViewModel(string filePath)
        {
            HtmlFilePath = filePath;
            HtmlContent = LoadHtmlDocument(filePath);
        }

        private string LoadHtmlDocument(string filePath) 
        {
            if (!File.Exists(filePath))
                return "<html><body><h2>Cover page not found</h2></body></html>";

            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                // Puts the exception message into the page body so the reader sees why loading
                // failed.
                return $"<html><body><h2>Error loading cover page</h2><p>{ex.Message}</p></body></html>";
            }
        }


        [ObservableProperty] private string _htmlContent;
        [ObservableProperty] private string _htmlFilePath;
    }
}
