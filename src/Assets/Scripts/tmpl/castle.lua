return {
    [100] = { model_name = "chengbao_1" },
    [200] = { model_name = "chengbao_2" },
    [300] = { model_name = "chengbao_3" },
    [400] = { model_name = "chengbao_4" },
}
