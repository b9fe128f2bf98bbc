[
  { "name": "Rich text editor", "alias": "rte", "view": "rte", "icon": "icon-article" },
  { "name": "Image", "alias": "media", "view": "media", "icon": "icon-picture" },
  { "name": "Headline", "alias": "headline", "view": "textstring", "icon": "icon-coin", "config": { "style": "font-size: 36px", "markup": "<h1>#value#</h1>" } },
  { "name": "Quote", "alias": "quote", "view": "textstring", "icon": "icon-quote", "config": { "markup": "<blockquote>#value#</blockquote>" } },
  { "name": "Feature", "alias": "feature", "view": "/App_Plugins/DocTypeGridEditor/Views/doctypegrideditor.html", "icon": "icon-item-arrangement" }
]
