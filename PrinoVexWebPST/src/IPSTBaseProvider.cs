/*
 * Declares what a PST provider exposes: conversion of a stored file or folder entity into a
 * ProviderItem subtype, partial by default. It also exposes its document type, the context user's
 * email ID and the repository set.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.PST.DataProvider.Repositories;

namespace PrinoVex.Web.PST
{
    public interface IPSTBaseProvider
    {
        TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true) where TItem : ProviderItem;
        ItemType GetPSTDocumentType();
        string ContextUserEmailID { get; }
        IPSTRepository PSTRepository { get; }
    }
}
