/*
 * Reports each registered purchase to the Purchase-Callback AWS Lambda, listening for
 * OnTransactionRegistered only while enabled. Once the Lambda's reply parses as Success, it fires
 * OnTransactionSuccess with the same transaction, which ZENRILIA_Analytics turns into analytics
 * purchase events. GetStatus maps the reply body to a PurchaseCallbackResponseStatus by its error
 * code or a leading Success.
 */
using System;
using UnityEngine;


public class LambdaLogger : MonoBehaviour
{
  #region Classes
  #endregion

  #region Enum
  public enum PurchaseCallbackResponseStatus
  {
    None,
    TransactionAlreadyExists, //Error 100: "Transaction already exists. 
    WrongEventType, //Error 001: "Calling lambda function with wrong eventType. Purchase events for this lambda function!"
    UnableToInsertTransaction, //Error 200: 
    UnableToQueryDatabase, //Error 101:
    InvalidInputData, //Error 002: 
    Success
  }
  #endregion

  #region Public Variables
  /// <summary>
  /// Passed to every PurchaseLogItem this component builds.
  /// </summary>
  public bool m_useDistributionEnvironment;
  #endregion


  #region Private Variables
  private const string PURCHASE_CALLBACK_LAMBDA = "Purchase-Callback";
  private const string PURCHASE_CALLBACK_EVENT_TYPE = "Purchase";
  #endregion

  #region MonoBehaviour Functions
  void Start()
    {
        
    }
  #endregion

  #region Public Functions

  #endregion

  #region Private Functions
  void OnEnable()
  {
    EventManager.instance.register<TransactionData>("OnTransactionRegistered", OnTransactionRegistered);
  }

  void OnDisable()
  {
    EventManager.instance.unregister<TransactionData>("OnTransactionRegistered", OnTransactionRegistered);
  }

  #endregion

  #region Event Handlers
  private void OnTransactionRegistered(TransactionData transaction)
  {
    // The record copies ids, purchase date, currency and localized price from the transaction, and
    // adds this device's identifier and the platform name.
    PurchaseLogItem purchase = new PurchaseLogItem(m_useDistributionEnvironment)
      {
        transactionId = transaction.transactionId,
        deviceId = SystemInfo.deviceUniqueIdentifier,
        productId = transaction.product.productId,
        m_purchaseDate = transaction.purchaseDate,
        currency = transaction.product.price.IsoCurrencyCode,
        m_price = transaction.product.price.LocalizedPrice,
        platform = Application.platform.ToString()
      };

    string logMessage = "Invoking AWS Lambda 'Purchase-Callback'. Logging Purchase\ntransactionId: " + purchase.transactionId + "\ndeviceId: " + purchase.deviceId +
                         "\nproductId: " + purchase.productId + "\npurchaseDate: " + purchase.m_purchaseDate;
    // Without AWS_Util the purchase is only logged as an error, and OnTransactionSuccess is never
    // fired for it.
    if (AWS_Util.instance == null)
    {
      Debug.LogError("AWS is not initialized! Unable to log purchase, keeping intent in local storage." + "\n\nIntent:\n" + logMessage); ;
      return;
    }

    AWS_Util.instance.LambdaInvoke(PURCHASE_CALLBACK_LAMBDA, PURCHASE_CALLBACK_EVENT_TYPE, purchase,
      (response, body) =>
      {
        Debug.Log("Lambda Response Status: " + response.HttpStatusCode + "\n" + body);

        // Any status other than Success, including None for an unrecognized reply, leaves the
        // transaction without a success event.
        PurchaseCallbackResponseStatus status = GetStatus(body);
        if (status == PurchaseCallbackResponseStatus.Success)
          EventManager.instance.fire<TransactionData>("OnTransactionSuccess", transaction);
      },
      null
    );
  }

  #endregion

  #region Public Static Functions
  public static PurchaseCallbackResponseStatus GetStatus(string responseBody)
  {
    // The first "Error NNN:" code in the body decides the status; for example, a body containing
    // "Error 100:" yields TransactionAlreadyExists.
    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(responseBody, @"Error (\d{3}):");
    if (m.Success)
    {
      switch (m.Groups[1].Value)
      {
        case "001":
          return PurchaseCallbackResponseStatus.WrongEventType;
        case "002":
          return PurchaseCallbackResponseStatus.InvalidInputData;
        case "100":
          return PurchaseCallbackResponseStatus.TransactionAlreadyExists;
        case "101":
          return PurchaseCallbackResponseStatus.UnableToQueryDatabase;
        case "200":
          return PurchaseCallbackResponseStatus.UnableToInsertTransaction;
      }
    }
    else
    {
      // The Success prefix is checked only when no error code matched, so an error code anywhere
      // in the body wins.
      if (responseBody.StartsWith("Success"))
        return PurchaseCallbackResponseStatus.Success;
    }

    // Reached for an unknown code such as "Error 300:", or for a body with no code that does not
    // start with Success.
    return PurchaseCallbackResponseStatus.None;
  }
  #endregion
}
